/*
 * Binds one checkbox to a boolean setting and keeps the two in step in both directions. On load it
 * reads the stored value into the checkbox and the State property, then attaches the checkbox
 * handlers. Those handlers push each user toggle to every setting in the handler's list and
 * re-raise Checked or Unchecked. Notify pulls the stored value back into the checkbox. The IsMuted
 * flag is raised around programmatic changes so that UpdateNSSetting returns early and the change
 * is not written back as if the user had made it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ZaldeNix
{
    [TemplatePart(Name = "PART_CheckBox", Type = typeof(System.Windows.Controls.CheckBox))]
    public partial class NahimicSettingsOnOff : SettingsUserControl
    {
        /// <summary>
        /// Defaults to true. Any change, including one from a binding, is forwarded to the checkbox
        /// by OnStateChanged. Once the checkbox handlers are attached, that toggle writes the new
        /// value to the settings.
        /// </summary>
        public static readonly DependencyProperty StateProperty = 
            DependencyProperty.Register("State", typeof(bool), typeof(NahimicSettingsOnOff), new PropertyMetadata(true, new PropertyChangedCallback(OnStateChanged)));
        
        /// <summary>
        /// Raised after a user check has been written to the settings; the sender passed on is the
        /// checkbox, not this control.
        /// </summary>
        public event System.EventHandler Checked;
        public event System.EventHandler Unchecked;

        public bool State
        {
            get { return (bool)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }
        public NahimicSettingsOnOff()
        {
            this.InitializeComponent();
        }

        public NahimicSettingsOnOff(bool bExpertMode)
            : base(bExpertMode)
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Only mirrors the value into the checkbox and leaves IsMuted alone, so whether the
        /// settings get written depends on the checkbox handlers reacting to the change.
        /// </summary>
        private static void OnStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NahimicSettingsOnOff control = (NahimicSettingsOnOff)d;
            control.PART_CheckBox.IsChecked = (bool)e.NewValue;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!IsSettingValid)
                return;

            // Muting first stops the checkbox change below from being written back. The handlers
            // are attached only after the initial value is in place, so loading raises no Checked
            // or Unchecked event of this control.
            SettingsHandler.IsMuted = true;
            SettingsHandler.NSSetting.GetBoolSetting(out bool bValue);
            PART_CheckBox.IsChecked = bValue;
            this.SetCurrentValue(NahimicSettingsOnOff.StateProperty, bValue);
            PART_CheckBox.Checked += PART_CheckBox_Checked;
            PART_CheckBox.Unchecked += PART_CheckBox_Unchecked;
            SettingsHandler.IsMuted = false;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (!IsSettingValid)
                return;

            // Pairs with the subscriptions made on load, so a later reload does not attach the
            // handlers twice.
            PART_CheckBox.Checked -= PART_CheckBox_Checked;
            PART_CheckBox.Unchecked -= PART_CheckBox_Unchecked;
        }

        private void PART_CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (!IsSettingValid)
                return;

            // The settings are written before State changes and before subscribers are told, so a
            // Checked listener already sees the new stored value.
            UpdateNSSetting();
            this.SetCurrentValue(NahimicSettingsOnOff.StateProperty, true);
            if (Checked != null)
            {
                Checked(sender, e);
            }
        }

        private void PART_CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!IsSettingValid)
                return;

            UpdateNSSetting();
            this.SetCurrentValue(NahimicSettingsOnOff.StateProperty, false);
            if (Unchecked != null)
            {
                Unchecked(sender, e);
            }
        }

        public override void Notify(NahimicSettingsControlLib.ENahimicSetting eSetting)
        {
            if (!IsSettingValid)
                return;

            UpdateCheckBox();
        }

        /// <summary>
        /// True only when a setting object is present and reports the bool type. Every handler here
        /// returns early otherwise, so the control does nothing for other setting types.
        /// </summary>
        bool IsSettingValid
        {
            get
            {
                if (SettingsHandler.NSSetting == null)
                    return false;

                NahimicSettingsControlLib.ENahimicSettingType eType = new NahimicSettingsControlLib.ENahimicSettingType();
                SettingsHandler.NSSetting.GetType(ref eType);
                if (eType != NahimicSettingsControlLib.ENahimicSettingType.ENAHIMIC_SETTING_BOOL)
                    return false;

                return true;
            }
        }

        private void UpdateNSSetting()
        {
            if (SettingsHandler.IsMuted)
                return;

            // Compares each setting in the list with the checkbox and writes only those that
            // differ. For example, with the box checked, a setting already true is left alone and
            // one reading false is set to true.
            foreach (var setting in SettingsHandler.NSSettingList)
            {
                setting.GetBoolSetting(out var bSetting);
                var newState = PART_CheckBox.IsChecked.Value;
                if (bSetting != newState)
                {
                    setting.SetBoolSetting(newState);
                }
            }
        }

        /// <summary>
        /// Reads only the primary setting, not the whole list. It updates the checkbox under
        /// IsMuted, so the handler's write step is skipped, though State and the Checked or
        /// Unchecked event still follow.
        /// </summary>
        private void UpdateCheckBox()
        {
            var newState = this.PART_CheckBox.IsChecked.Value;
            SettingsHandler.NSSetting.GetBoolSetting(out var bSetting);
            if (newState != bSetting)
            {
                SettingsHandler.IsMuted = true;
                PART_CheckBox.IsChecked = bSetting;
                SettingsHandler.IsMuted = false;
            }
        }

        /// <summary>
        /// Replaces the checkbox reference with the template's part when the applied template has
        /// one; otherwise the existing reference is kept.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            var partCheckBox = this.GetTemplateChild("PART_CheckBox") as CheckBox;
            if (partCheckBox != null)
            {
                this.PART_CheckBox = partCheckBox;
            }

            partCheckBox = null;
        }
    }
}
