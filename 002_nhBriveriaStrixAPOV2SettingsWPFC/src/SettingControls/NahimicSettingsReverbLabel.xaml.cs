/*
 * Displays the name of the reverb preset held by a setting as label text. The constructor fixes
 * which setting the control follows, the label is filled on load, and Notify refills it with
 * IsBlind raised around the update.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ZaldeNix
{
    [TemplatePart(Name = "PART_Label", Type = typeof(Label))]
    public partial class NahimicSettingsReverbLabel : SettingsUserControl
    {
        public NahimicSettingsReverbLabel()
        {
            this.InitializeComponent();
            this.NSetting = NahimicSettingsControlLib.ENahimicSetting.ENahimicAPI2_SoundTheaterReverb_ReverbPresetLabel;
        }

        /// <summary>
        /// Uses the template's label when the applied template has one; otherwise it keeps the
        /// existing reference that UpdateLabel writes to.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            var partLabel = this.GetTemplateChild("PART_Label") as Label;
            if (partLabel != null)
            {
                this.PART_Label = partLabel;
            }

            partLabel = null;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateLabel();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void UpdateLabel()
        {
            int value = 0;
            // The stored value is read as an integer and turned into a display name by Reverb. The
            // label shows only that name, not the number.
            this.SettingsHandler.NSSetting.GetLongSetting(out value);
            Reverb reverb = new Reverb(value);

            this.PART_Label.Content = reverb.Name;
        }

        public override void Notify(NahimicSettingsControlLib.ENahimicSetting eSetting)
        {
            this.SettingsHandler.IsBlind = true;
            UpdateLabel();
            this.SettingsHandler.IsBlind = false;
        }

    }
}
