/*
 * Shows one named audio profile as a radio button and keeps it in step with the profile assigned
 * to the default application. ProfileName is resolved to a profile by name, and Application is
 * filled on Loaded from the default application. UpdateRadioButton checks the button when the
 * application's current profile equals the resolved one. Checking the button assigns that profile
 * to the application and raises Checked. While loaded, the control is registered as a notification
 * client, so application changes recheck the button and profile removals re-resolve the name.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using NahimicSettingsControlLib;
using ZaldeNix.ProfileControls;

namespace ZaldeNix
{
    /// <summary>
    /// Interaction logic for ProfileRadioButton.xaml
    /// </summary>
    [TemplatePart(Name = "PART_RadioButton", Type = typeof(RadioButton))]
    public partial class ProfileRadioButton : UserControl, INSNotificationClient
    {
        /// <summary>
        /// Changing Application reruns UpdateRadioButton, so the assignment in Loaded already sets
        /// the initial checked state.
        /// </summary>
        public static readonly DependencyProperty ApplicationProperty =
            DependencyProperty.Register("Application", typeof(INSApplication), typeof(ProfileRadioButton), new PropertyMetadata(OnApplicationChanged));

        public static readonly DependencyProperty ProfileNameProperty =
            DependencyProperty.Register("ProfileName", typeof(string), typeof(ProfileRadioButton), new PropertyMetadata(OnProfileNameChanged));

        /// <summary>
        /// Holds the ID of the profile the application currently uses. UpdateRadioButton updates it
        /// whether or not that profile matches this button's; until then it is
        /// SettingsUserControl.DefaultProfileId.
        /// </summary>
        public static readonly DependencyProperty CurrentProfileIdProperty =
            DependencyProperty.Register("CurrentProfileId", typeof(Guid), typeof(ProfileRadioButton), new PropertyMetadata(SettingsUserControl.DefaultProfileId));

        /// <summary>
        /// Profile matched by ProfileName. It is null when no profile has that name or the lookup
        /// threw, and in both cases the radio button is disabled.
        /// </summary>
        private NSProfile _profile;

        /// <summary>
        /// Event triggered when a profile is selected
        /// </summary>
        public event EventHandler Checked;

        /// <summary>
        /// Event triggered when a profile is deselected
        /// </summary>
        public event EventHandler Unchecked;

        private static void OnApplicationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var pRadioButton = (ProfileRadioButton)d;
            pRadioButton.UpdateRadioButton();
        }

        private static void OnProfileNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var pRadioButton = (ProfileRadioButton)d;
            // Resolves the name first, so that UpdateRadioButton compares against the new profile.
            pRadioButton.SetProfile(e.NewValue.ToString());
            pRadioButton.UpdateRadioButton();
        }

        /// <summary>
        /// Application for this setting
        /// null if global setting
        /// else process pid
        /// </summary>
        public INSApplication Application
        {
            get { return (INSApplication)GetValue(ApplicationProperty); }
            set { SetValue(ApplicationProperty, value); }
        }

        public Guid CurrentProfileId
        {
            get { return (Guid)GetValue(CurrentProfileIdProperty); }
            set { SetValue(CurrentProfileIdProperty, value); }
        }
        
        /// <summary>
        /// The local name of the profile
        /// </summary>
        public string ProfileName
        {
            get { return (string)GetValue(ProfileNameProperty); }
            set { SetValue(ProfileNameProperty, value); }
        }

        /// <summary>
        /// Id of the associated profile
        /// </summary>
        public Guid ProfileId { get { return _profile.ID; } }

        /// <summary>
        /// ProfileRadioButton constructor
        /// </summary>
        public ProfileRadioButton()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            INSApplication application = null;
            NahimicSettingsControl.s_NahimicSettings.OpenDefaultApplication(out application);
            Application = application;
            
            // Without a resolved profile, the button is forced unchecked and disabled; otherwise
            // its state is recomputed against the application just assigned.
            if(_profile == null)
            {
                PART_RadioButton.IsChecked = false;
                PART_RadioButton.IsEnabled = false;
            }
            else
            {
                UpdateRadioButton();
            }
            
            // The Checked handler is attached only after the initial state is set, so checking the
            // button during loading does not write the profile back to the application.
            PART_RadioButton.Checked += PART_RadioButton_Checked;

            INSNotificationClient notify = this;
            // Pairs with the unregistration in Unloaded; every Loaded registers again.
            NahimicSettingsControl.s_NahimicSettings.RegisterNotificationClient(ref notify);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            PART_RadioButton.Checked -= PART_RadioButton_Checked;
            
            INSNotificationClient notify = this;
            NahimicSettingsControl.s_NahimicSettings.UnregisterNotificationClient(ref notify);
        }

        private void PART_RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // The profile is assigned before Checked is raised, so listeners see the application
            // already switched.
            SetProfileOnApplication();
            if (Checked != null)
            {
                Checked(this, e);
            }
        }

        private void PART_RadioButton_Unchecked(object sender, RoutedEventArgs e)
        {
            if (Unchecked != null)
            {
                Unchecked(this, e);
            }
        }
        #region INSNotificationClient Members

        public void ApplicationChanged(Guid appId)
        {
            Console.WriteLine("ProfileSelector ApplicationChanged");
            
            // The update is queued on the control's Dispatcher, so the radio button is only
            // touched from its own thread, whatever thread delivers the notification.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                UpdateRadioButton();
            }));
        }

        public void ProfileAdded(Guid profileId)
        {
        }

        public void ProfileRemoved(Guid profileId)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                // Re-resolving by name clears _profile and disables the button when the removed
                // profile was this one; the checked state is not recomputed here.
                SetProfile(ProfileName);
            }));

        }

        public void GlobalSettingChanged(ENahimicSetting value) { }
        public void GlobalStreamListChanged() { }
        public void ApplicationAdded(Guid appId) { }
        public void ApplicationRemoved(Guid appId) { }
        public void ApplicationSettingChanged(Guid appId, ENahimicSetting value) { }
        public void ApplicationStreamListChanged(Guid profileId) { }
        public void ProfileChanged(Guid profileId) { }
        public void ProfileSettingChanged(Guid profileId, ENahimicSetting value) { }
        #endregion

        /// <summary>
        /// OnApplyTemplate
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            RadioButton pPartRadioButton = this.GetTemplateChild("PART_RadioButton") as RadioButton;
            if (pPartRadioButton != null)
            {
                // Keeps the reference set by InitializeComponent when the template has no such
                // child.
                PART_RadioButton = pPartRadioButton;
            }

        }

        #region Private methods

        private void SetProfile(string profileName)
        {
            try
            {
                int profileCount = 0;
                NahimicSettingsControl.s_NahimicSettings.GetProfileCount(ref profileCount);

                // Linear search by display name over every profile index; the first match wins, so
                // of two profiles with the same name the lower index is used.
                for (int i = 0; i < profileCount; i++)
                {
                    INSProfile profile = null;
                    NahimicSettingsControl.s_NahimicSettings.GetProfile(i, ref profile);
                    string name = null;
                    profile.GetName(out name);

                    if (name == profileName)
                    {
                        _profile = new NSProfile(profile);
                        PART_RadioButton.IsEnabled = true;
                        return;
                    }
                }
                
            }
            catch
            {
            }
            // Reached both when no name matches and when any settings call throws; either way the
            // control ends with no profile and a disabled button.
            _profile = null;
            PART_RadioButton.IsEnabled = false;
        }

        private void UpdateRadioButton()
        {
            // Does nothing until both a profile and an application are known, and then leaves the
            // current checked state untouched.
            if (_profile != null && Application != null)
            {
                var newProfile = default(INSProfile);
                Application.GetProfile(out newProfile);
                var nsProfile = new NSProfile(newProfile);
                
                CurrentProfileId = nsProfile.ID;
                
                // Checks the button only when NSProfile.Equals matches the application's profile
                // to this button's. Once the Checked handler is attached, setting IsChecked to
                // true here also raises Checked, and that assigns the same profile to the
                // application again.
                if (nsProfile.Equals(_profile))
                {
                    PART_RadioButton.IsChecked = true;
                    return;
                }
                else
                {
                    PART_RadioButton.IsChecked = false;
                }
                
            }
        }

        private void SetProfileOnApplication()
        {
            if (_profile != null && Application != null)
            {
                // Does nothing unless both a profile and an application are present.
                Application.SetProfile(_profile.INSProfile);
            }
        }

        #endregion
    }

}
