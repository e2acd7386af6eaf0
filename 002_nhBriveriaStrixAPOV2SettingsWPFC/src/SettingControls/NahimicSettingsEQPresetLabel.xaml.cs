/*
 * Shows the name of the profile's current equalizer preset in a label. The label is filled on
 * Loaded and refreshed on every Notify callback by reading the preset name straight from the
 * profile. NSettingList names the "is current preset" setting of each preset mode, which are the
 * settings this control is tied to.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ZaldeNix
{
    /// <summary>
    /// Interaction logic for NahimicSettingsEQPresetLabel.xaml
    /// </summary>
    [TemplatePart(Name = "PART_Label", Type = typeof(Label))]
    public partial class NahimicSettingsEQPresetLabel : SettingsUserControl
    {

        /// <summary>
        /// NahimicSettingsEQPresetLabel constructor
        /// </summary>
        public NahimicSettingsEQPresetLabel()
            : base()
        {
            InitializeComponent();

            // Holds one entry per preset mode. Adding a mode means adding its is-current setting
            // here; the label text itself comes from GetCurrentEqPreset, not from this list.
            NSettingList = new NahimicSettingEntryList()
            {
                new NahimicSettingEntry(NahimicSettingsControlLib.ENahimicSetting.ENS_AUDIO_PROFILE_IS_CURRENT_EQ_PRESET_GUEST_MODE),
                new NahimicSettingEntry(NahimicSettingsControlLib.ENahimicSetting.ENS_AUDIO_PROFILE_IS_CURRENT_EQ_PRESET_VERY_HEAVYBASS_MODE),
                new NahimicSettingEntry(NahimicSettingsControlLib.ENahimicSetting.ENS_AUDIO_PROFILE_IS_CURRENT_EQ_PRESET_MUSIC_MODE),
                new NahimicSettingEntry(NahimicSettingsControlLib.ENahimicSetting.ENS_AUDIO_PROFILE_IS_CURRENT_EQ_PRESET_MOVIE_MODE),
                new NahimicSettingEntry(NahimicSettingsControlLib.ENahimicSetting.ENS_AUDIO_PROFILE_IS_CURRENT_EQ_PRESET_GAMING_MODE),
                new NahimicSettingEntry(NahimicSettingsControlLib.ENahimicSetting.ENS_AUDIO_PROFILE_IS_CURRENT_EQ_PRESET_LIVE_MODE),
                new NahimicSettingEntry(NahimicSettingsControlLib.ENahimicSetting.ENS_AUDIO_PROFILE_IS_CURRENT_EQ_PRESET_VOICE_MODE),
                new NahimicSettingEntry(NahimicSettingsControlLib.ENahimicSetting.ENS_AUDIO_PROFILE_IS_CURRENT_EQ_PRESET_CUSTOM_MODE),
                new NahimicSettingEntry(NahimicSettingsControlLib.ENahimicSetting.ENS_AUDIO_PROFILE_IS_CURRENT_EQ_PRESET_MOBILEGAMING_MODE),
                new NahimicSettingEntry(NahimicSettingsControlLib.ENahimicSetting.ENS_AUDIO_PROFILE_IS_CURRENT_EQ_PRESET_HEARINGASSIST)
            };
        }

        /// <summary>
        /// OnApplyTemplate
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Label pPartLabel = this.GetTemplateChild("PART_Label") as Label;
            if (pPartLabel != null)
            {
                // Keeps the reference set by InitializeComponent when the template lacks a
                // PART_Label child.
                PART_Label = pPartLabel;
            }
        }
        
        #region EventHandlers

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateLabel();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void UpdateLabel()
        {
            string eqPreset = null;
            // A null preset name is shown as "Custom"; an empty string is shown as it is.
            SettingsHandler.NSProfile.GetCurrentEqPreset(out eqPreset);
            if (eqPreset == null)
                eqPreset = "Custom";

            PART_Label.Content = eqPreset;
        }

        #endregion

        #region INSCallbackHandler Members

        /// <summary>
        /// Event triggered when a notification occurs
        /// </summary>
        /// <param name="eSetting">Setting notification</param>
        public override void Notify(NahimicSettingsControlLib.ENahimicSetting eSetting)
        {
            // The label is reread in full whichever setting changed. IsBlind is set only while the
            // refresh runs and is cleared right after it.
            SettingsHandler.IsBlind = true;
            UpdateLabel();
            SettingsHandler.IsBlind = false;
        }
        #endregion

    }
}
