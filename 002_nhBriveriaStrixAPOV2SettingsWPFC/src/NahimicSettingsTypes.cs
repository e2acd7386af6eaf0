/*
 * Shared types for the settings UI. Two observer interfaces receive setting-change notifications:
 * one is keyed by application and profile ids and also hears stream-list changes, the other is
 * keyed by a device id. An entry class and its observable list wrap single settings for binding. A
 * static helper maps a value linearly between ranges. Enums name text-box validation states,
 * speaker positions and the channel bits of an audio layout.
 */
using System;
using System.Collections.ObjectModel;
using NahimicSettingsControlLib;

namespace ZaldeNix
{
    public interface INahimicSettingsObserver
    {
        bool IsBlind { get; }
        /// <summary>
        /// Both ids are nullable, so a change can arrive without an application or a profile
        /// attached.
        /// </summary>
        void SettingChanged(ENahimicSetting value, Guid? appId, Guid? profileId);
        void StreamListChanged();
    }

    public interface INahimicSettingsObserverExpert
    {
        bool IsBlind { get; }
        void SettingChanged(ENahimicSetting value, Guid? deviceId);
    }

    public delegate void ProfileSettingChangedEvent(object sender, Guid profileId, ENahimicSetting setting);

    public class NahimicSettingEntry
    {
        public NahimicSettingEntry(ENahimicSetting setting)
        {
            NSetting = setting;
        }

        public ENahimicSetting NSetting { get; set; }
    }

    public class NahimicSettingEntryList : ObservableCollection<NahimicSettingEntry>
    {
    }

    public static class NahimicSettingsUtils
    {
        /// <summary>
        /// Maps linearly and does not clamp, so values outside the source range extrapolate beyond
        /// the target range. For example, value 5 in [0; 10] to [100; 200] gives dScaled 0.5 and
        /// returns 150. When MinValue equals MaxValue, the division is by zero, which in double
        /// arithmetic yields infinity or NaN rather than an exception.
        /// </summary>
        public static double Scale(double value, double MinValue, double MaxValue, double MinScaledValue, double MaxScaledValue)
        {
            // Scale [MinValue; MaxValue] to [0; 1], then [0; 1] to [MinScaledValue; MaxScaledValue]
            double dScaled = (value - MinValue) / (MaxValue - MinValue);
            return (dScaled * (MaxScaledValue - MinScaledValue)) + MinScaledValue;
        }
    }

    public enum TextBoxValueState
    {
        ValueState_Default,
        ValueState_Valid,
        ValueState_Invalid,
    }

    /// <summary>
    /// Values are implicit and consecutive in declaration order, from k_FrontLeft20 as 0 to
    /// k_SideRight71 as 19.
    /// </summary>
    public enum ESpeakerId
    {
        k_FrontLeft20,
        k_FrontRight20,
        k_FrontLeft40,
        k_FrontRight40,
        k_RearLeft40,
        k_RearRight40,
        k_FrontLeft51,
        k_FrontRight51,
        k_Center51,
        k_SubWoofer51,
        k_RearLeft51,
        k_RearRight51,
        k_FrontLeft71,
        k_FrontRight71,
        k_Center71,
        k_SubWoofer71,
        k_RearLeft71,
        k_RearRight71,
        k_SideLeft71,
        k_SideRight71,
    }

    // Channel bits of an audio layout, as Windows numbers the speakers of a channel mask.
    [Flags]
    public enum EAudioMask
    {
        kChFrontLeft = 0x1,
        kChFrontRight = 0x2,
        kChFrontCenter = 0x4,
        kChLowFrequency = 0x8,
        kChBackLeft = 0x10,
        kChBackRight = 0x20,
        kChSideLeft = 0x200,
        kChSideRight = 0x400,
        /// <summary>
        /// Each layout extends the previous one: k_STEREO is 0x3, k_QUADRI is 0x33, k_5POINT1 is
        /// 0x3F and k_7POINT1 is 0x63F.
        /// </summary>
        k_STEREO = kChFrontLeft | kChFrontRight,
        k_QUADRI = k_STEREO | kChBackLeft | kChBackRight,
        k_5POINT1 = k_QUADRI | kChFrontCenter | kChLowFrequency,
        k_7POINT1 = k_5POINT1 | kChSideLeft | kChSideRight,
        /// <summary>
        /// These aliases share the values of the layouts above, so comparing against either name
        /// gives the same result.
        /// </summary>
        _4_0_Speaker = k_QUADRI,
        _5_1_Speaker = k_5POINT1,
        _7_1_Speaker = k_7POINT1,
    }
}
