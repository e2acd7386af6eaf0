/*
 * Shows one radio button that stands for either the On or the Off side of a boolean setting, so
 * two of these sharing a GroupName form an On/Off pair. IsOffButton inverts the mapping: State
 * tracks the setting value, while the radio is checked when that value matches its side.
 * Initialisation waits until the template has been applied and the control has loaded, in either
 * order. It then reads the setting, sets the radio and attaches its handlers. User clicks write
 * the value to every setting in the list, and Notify pulls the stored value back under IsMuted so
 * it is not written again.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace ZaldeNix
{
    [TemplatePart(Name = "PART_NSRadio", Type = typeof(System.Windows.Controls.RadioButton))]
    public partial class NahimicSettingsOnOffRadio : SettingsUserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// This DependencyProperty is false when "Off" button is selected,
        /// and is true when "On" is selected
        /// </summary>
        public static readonly DependencyProperty StateProperty =
            DependencyProperty.Register("State", typeof(bool), typeof(NahimicSettingsOnOffRadio));
        public static readonly DependencyProperty GroupNameProperty =
            DependencyProperty.Register("GroupName", typeof(string), typeof(NahimicSettingsOnOffRadio));
        public static readonly DependencyProperty IsOffButtonProperty =
            DependencyProperty.Register("IsOffButton", typeof(bool), typeof(NahimicSettingsOnOffRadio));
        
        public event System.EventHandler Checked;
        public event System.EventHandler Unchecked;
        public event System.EventHandler OnStateChanged;

        /// <summary>
        /// Init runs only when the template has been applied, the control has loaded and it has not
        /// already run. This flag marks that last condition and is cleared by Uninit.
        /// </summary>
        private bool _initialized          = false;
        /// <summary>
        /// Set on Loaded.
        /// </summary>
        private bool _settingisready       = false;
        /// <summary>
        /// Set in OnApplyTemplate.
        /// </summary>
        private bool _iscontrolinitialized = false;

        /// <summary>
        /// Setting State through this property also raises OnStateChanged, with the radio as
        /// sender, and PropertyChanged. A binding or a direct SetValue call goes straight to the
        /// dependency property and raises neither.
        /// </summary>
        public bool State
        {
            get { return (bool)GetValue(StateProperty); }
            set
            {
                SetValue(StateProperty, value);
                if (OnStateChanged != null)
                {
                    OnStateChanged(PART_NSRadio, new System.Windows.RoutedEventArgs());
                }
                NotifyPropertyChanged("State");
            }
        }

        public bool IsOffButton
        {
            get { return (bool)GetValue(IsOffButtonProperty); }
            set { SetValue(IsOffButtonProperty, value); }
        }

        public string GroupName
        {
            get{ return (string)GetValue(GroupNameProperty); }
            set { SetValue(GroupNameProperty, value); }
        }

        public NahimicSettingsOnOffRadio()
        {
            this.InitializeComponent();
        }
        
        public NahimicSettingsOnOffRadio(bool bExpertMode)
            : base(bExpertMode)
        {
            this.InitializeComponent();
        }

        private void Init()
        {
            if (!IsSettingValid)
                return;
            
            if (_iscontrolinitialized == true &&
                _settingisready == true &&
                _initialized == false)
            {
                // Muted so the initial IsChecked change is not written back; the handlers are also
                // attached only afterwards.
                SettingsHandler.IsMuted = true;

                SettingsHandler.NSSetting.GetBoolSetting(out var bValue);
                bool bCheck;
                // For the Off button the radio is checked when the setting is false. For example,
                // a stored false checks the Off radio and leaves the On radio of its group
                // unchecked, while State still receives the raw value false.
                if (IsOffButton == true)
                    bCheck = !bValue;
                else
                    bCheck = bValue;

                // The group name is copied to the inner radio so that radios in different controls
                // exclude each other.
                PART_NSRadio.GroupName = GroupName;
                PART_NSRadio.IsChecked = bCheck;

                State = bValue;

                PART_NSRadio.Checked += NSRadioButton_Checked;
                PART_NSRadio.Unchecked += NSRadioButton_Unchecked;

                SettingsHandler.IsMuted = false;

                _initialized = true;
            }

        }
        private void Uninit()
        {
            // Returns early unless Init has attached the handlers, so the unsubscriptions never
            // run without a matching subscription.
            if (!_initialized)
                return;

            if (!IsSettingValid)
                return;
            
            PART_NSRadio.Checked -= NSRadioButton_Checked;
            PART_NSRadio.Unchecked -= NSRadioButton_Unchecked;

            _initialized = false;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loading only marks the setting side ready; Init still waits for OnApplyTemplate if
            // the template has not been applied yet.
            _settingisready = true;
            Init();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Uninit();
        }

        
        /// <summary>
        /// In a group, a click raises Checked on the clicked radio and Unchecked on the radio it
        /// deselects, so both handlers end up in UpdateNSSetting.
        /// </summary>
        private void NSRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (!IsSettingValid)
                return;

            UpdateNSSetting();
            if (Checked != null)
            {
                Checked(sender, e);
            }
        }
        
        private void NSRadioButton_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!IsSettingValid)
                return;

            UpdateNSSetting();
            if (Unchecked != null)
            {
                Unchecked(sender, e);
            }
        }


        public override void Notify(NahimicSettingsControlLib.ENahimicSetting eSetting)
        {
            if (!IsSettingValid)
                return;

            UpdateRadioBox();
        }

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

            foreach (var setting in SettingsHandler.NSSettingList)
            {
                setting.GetBoolSetting(out var bSetting);
                // Converts the radio state to the setting value. The On radio gives IsChecked as
                // is and the Off radio gives its inverse, so a checked Off radio gives false.
                var bnewState = !IsOffButton ? PART_NSRadio.IsChecked.Value : !PART_NSRadio.IsChecked.Value;

                if (bSetting != bnewState)
                {
                    setting.SetBoolSetting(bnewState);
                    // State is set only when a setting differed, and then to the value just
                    // written.
                    State = bnewState;
                }
            }
        }

        private void UpdateRadioBox()
        {
            // Equivalent to IsChecked XOR IsOffButton, the same mapping UpdateNSSetting uses: an
            // unchecked Off radio means true.
            bool bnewState = (PART_NSRadio.IsChecked.Value && !IsOffButton) || (!PART_NSRadio.IsChecked.Value && IsOffButton);

            // Compares against the primary setting only. When it differs, the radio and State are
            // set under IsMuted, so the resulting Checked or Unchecked handling does not write
            // back.
            SettingsHandler.NSSetting.GetBoolSetting(out var bSetting);
            if (bnewState != bSetting)
            {
                SettingsHandler.IsMuted = true;

                if (IsOffButton == true)
                    PART_NSRadio.IsChecked = !bSetting;
                else
                    PART_NSRadio.IsChecked = bSetting;

                State = bSetting;
                SettingsHandler.IsMuted = false;
            }
        }

        public override void OnApplyTemplate()
        {
            // Detaches the handlers from the current radio before the reference may be replaced by
            // the new template's part. Init then reattaches to whichever radio is now held, and
            // does nothing if the control has not loaded yet.
            Uninit();
            base.OnApplyTemplate();

            RadioButton partNSRadio = this.GetTemplateChild("PART_NSRadio") as RadioButton;
            if (partNSRadio != null)
            {
                this.PART_NSRadio = partNSRadio;
            }
            partNSRadio = null;

            _iscontrolinitialized = true;
            Init();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        
        void NotifyPropertyChanged(string propertyName)
        {
            // Copies the delegate to a local before the null check, so the invocation uses the
            // same list that was tested.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
               handler(this, new PropertyChangedEventArgs(propertyName));
            }
            
        }
    }
}
