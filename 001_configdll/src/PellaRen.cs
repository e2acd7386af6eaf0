/*
 * Declares the enums for hotkey actions, setting categories and enhancer types. For every non-zero
 * hotkey action, the high byte matches an ESettingCategory value. Actions from 0x100 to 0x1FF are
 * overlay visibility, 0x200 to 0x2FF are client zone, 0x300 to 0x3FF are opacity and 0x400 and up
 * are enhancers.
 */
using System.Xml.Serialization;

namespace PellaRen
{
    /// <summary>
    /// Enum for sound messages shortcuts
    /// </summary>
    public enum ESMHotKeyAction
    {
        kShAc_None = 0,

        kShAc_ToggleDisplay = 0x100,
        kShAc_SizeInc = 0x200,
        /// <summary>
        /// Unnumbered members count up from the previous value. SizeDec is 0x201 and the list runs
        /// through kshAc_NextSizePreset at 0x210.
        /// </summary>
        kShAc_SizeDec,
        kShAc_MoveLeft,
        kShAc_MoveUp,
        kShAc_MoveRight,
        kShAc_MoveDown,
        kShAc_DisplayPreset1,
        kShAc_DisplayPreset2,
        kShAc_DisplayPreset3,
        kShAc_DisplayPreset4,
        kShAc_DisplayPreset5,
        kShAc_DisplayPreset6,
        kShAc_DisplayPreset7,
        kShAc_DisplayPreset8,
        kShAc_DisplayPreset9,
        kShAc_NextPosPreset,
        kshAc_NextSizePreset,

        // change display setting about opacity
        kShAc_OpacityInc = 0x300,
        kShAc_OpacityDec,

        // change speaker effects
        kShAc_NextEnhancer = 0x400,
        kShAc_ToggleAudioEnhancer,

        /// <summary>
        /// This member follows ToggleAudioEnhancer (0x401), so its value is 0x402, not the number
        /// of members.
        /// </summary>
        kSMHotKey_numHotKeys,
    }

    /// <summary>
    /// Sound Messages configuration categories
    /// </summary>
    enum ESettingCategory
    {
        kCat_OverlayVisibility = 0x100,
        kCat_OverlayClientZone = 0x200,
        kCat_OverlayOpacity = 0x300,
        kCat_Enhancers = 0x400,   
    }

    public enum EnhancerType
    {
        /// <summary>
        /// These values are set by hand and leave gaps. Casting 4, 5 or 8 gives a value with no
        /// name.
        /// </summary>
        kEnhancerType_LowRange = 1,
        kEnhancerType_MediumRange = 2,
        kEnhancerType_HighRange = 3,
        kEnhancerType_Fire = 6,
        kEnhancerType_Bomb = 7,
        kEnhancerType_AllThreats = 9,
    }
}
