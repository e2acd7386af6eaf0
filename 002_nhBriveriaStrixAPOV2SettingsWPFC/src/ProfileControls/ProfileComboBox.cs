/*
 * A combo box listing every profile from the settings service, showing and setting the profile
 * assigned to one application. The application comes from ApplicationName or, on load, from the
 * default application; with no application the control is disabled. On load it registers as a
 * notification client, builds Profiles and selects the application's current profile through
 * UpdateSelectedProfile, which raises _bUpdateUI so the selection handler does not write that
 * profile back. A user selection updates ProfileId and assigns the chosen profile to the
 * application. Service notifications are queued onto the dispatcher before they touch the list.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using NahimicSettingsControlLib;
using ZaldeNix.ProfileControls;

namespace ZaldeNix
{
    public class ProfileComboBox : System.Windows.Controls.ComboBox, INSNotificationClient
    {
        NahimicSettingsControlLib.INSApplication _application = null;
        ZaldeNix.ProfileControls.NSProfile _profile = null;
        /// <summary>
        /// True only while UpdateSelectedProfile changes SelectedItem, marking that selection as
        /// coming from the service rather than from the user.
        /// </summary>
        bool _bUpdateUI = false;

        // Using a DependencyProperty as the backing store for ProfileId. This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ProfileIdProperty =
            DependencyProperty.Register("ProfileId", typeof(Guid), typeof(ProfileComboBox), new PropertyMetadata(SettingsUserControl.DefaultProfileId));

        // Using a DependencyProperty as the backing store for ApplicationName.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ApplicationNameProperty =
            DependencyProperty.Register("ApplicationName", typeof(string), typeof(ProfileComboBox), new PropertyMetadata("Default", OnApplicationNameChanged));
        /// <summary>
        /// A non-null name opens that application into _application; null clears it, and
        /// UpdateSelectedProfile then disables the control.
        /// </summary>
        static void OnApplicationNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ProfileComboBox combo = (ProfileComboBox)d;
            string selectedApp = (string)e.NewValue;
            if (selectedApp != null)
                NahimicSettingsControl.s_NahimicSettings.OpenApplication(selectedApp, ref combo._application);
            else
                combo._application = null;
            combo.UpdateSelectedProfile();
        }

        #region "Public methods"
        public string ApplicationName
        {
            get { return (string)GetValue(ApplicationNameProperty); }
            set { SetValue(ApplicationNameProperty, value); }
        }

        public Guid ProfileId
        {
            get { return (Guid)GetValue(ProfileIdProperty); }
            set { SetValue(ProfileIdProperty, value); }
        }
        #endregion

        #region "Public delgates & events"
        public event ProfileSettingChangedEvent SettingChanged;
        #endregion

        #region "public Variables"
        private ObservableCollection<NSProfile> _profiles = new ObservableCollection<NSProfile>();

        public ObservableCollection<NSProfile> Profiles
        {
            get { return _profiles; }
        }
        #endregion

        public ProfileComboBox()
            : base()
        {
            Loaded += new RoutedEventHandler(ProfileComboBox_Loaded);
            Unloaded += new RoutedEventHandler(ProfileComboBox_Unloaded);
            SelectionChanged += new SelectionChangedEventHandler(ProfileComboBox_SelectionChanged);
        }


        void ProfileComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            INSNotificationClient notificationClient = this;
            // Notification callbacks can arrive from here on; the client is unregistered again in
            // the Unloaded handler.
            NahimicSettingsControl.s_NahimicSettings.RegisterNotificationClient(ref notificationClient);

            LoadApplication();
            LoadProfiles();
        }

        private void ProfileComboBox_Unloaded(object sender, RoutedEventArgs e)
        {
            INSNotificationClient notificationClient = this;
            NahimicSettingsControl.s_NahimicSettings.UnregisterNotificationClient(ref notificationClient);
        }

        /// <summary>
        /// Only added items matter, so a selection cleared to nothing leaves _profile and ProfileId
        /// unchanged. The profile is reopened by ID from the service before being assigned to the
        /// application.
        /// </summary>
        private void ProfileComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                _profile = (NSProfile)e.AddedItems[0];
                ProfileId = _profile.ID;

                if (!_bUpdateUI && _application != null)
                {
                    NahimicSettingsControlLib.INSProfile insProfile = null;
                    NahimicSettingsControl.s_NahimicSettings.OpenProfile(_profile.ID, out insProfile);
                    _application.SetProfile(insProfile);
                }
            }
        }

        #region "Private methods"
        /// <summary>
        /// Rebuilds the list from indexes 0 to count minus 1 with new wrappers each time, then
        /// reselects the application's profile, since the previously selected wrapper is no longer
        /// in the list.
        /// </summary>
        private void LoadProfiles()
        {
            Profiles.Clear();

            Int32 profileCount = 0;
            NahimicSettingsControl.s_NahimicSettings.GetProfileCount(ref profileCount);
            for (int i = 0; i < profileCount; i++)
            {
                NahimicSettingsControlLib.INSProfile insProfile = null;
                NahimicSettingsControl.s_NahimicSettings.GetProfile(i, ref insProfile);
                Profiles.Add(new NSProfile(insProfile));
            }

            this.ItemsSource = Profiles;

            UpdateSelectedProfile();

        }

        /// <summary>
        /// Example: if the application reports profile P, a new wrapper for P is assigned to
        /// SelectedItem and, since NSProfile equality is by ID, it matches the listed P; the
        /// selection handler then updates ProfileId but skips SetProfile because _bUpdateUI is
        /// true. _bUpdateUI must drop back to false at the end, or user selections would stop
        /// reaching the application.
        /// </summary>
        private void UpdateSelectedProfile()
        {
            NahimicSettingsControlLib.INSProfile insProfile = null;

            if (_application == null)
            {
                this.IsEnabled = false;
                return;
            }

            this.IsEnabled = true;
            _bUpdateUI = true;

            _application.GetProfile(out insProfile);

            if (insProfile != null)
            {
                _profile = new NSProfile(insProfile);
                this.SelectedItem = _profile;
            }
            else
            {
                _profile = null;
                this.SelectedItem = null;
            }

            _bUpdateUI = false;
        }

        /// <summary>
        /// Opens the default application as the fallback when no ApplicationName has been applied,
        /// and registers this control as a notification client.
        /// </summary>
        private void LoadApplication()
        {
            NahimicSettingsControlLib.INSApplication insApplication = null;
            NahimicSettingsControl.s_NahimicSettings.OpenDefaultApplication(out insApplication);
            // An application named before the load stays
            _application = _application ?? insApplication;

            INSNotificationClient client = this;
            NahimicSettingsControl.s_NahimicSettings.RegisterNotificationClient(ref client);
        }

        private void SetProfileOnApplication()
        {
            if (_profile != null && _application != null)
            {
                _application.SetProfile(_profile.INSProfile);
            }
        }
        #endregion

        #region "NSNotificationClient implementation"
        public void ApplicationChanged(Guid appId)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
            }));
        }

        /// <summary>
        /// Adding or removing a profile reloads the full list, since it is built by index, and
        /// resynchronizes the selection; BeginInvoke runs this on the thread that owns the control.
        /// </summary>
        public void ProfileAdded(Guid profileId)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                LoadProfiles();
                UpdateSelectedProfile();
            }));
        }

        public void ProfileRemoved(Guid profileId)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                LoadProfiles();
                UpdateSelectedProfile();
            }));
        }

        public void GlobalSettingChanged(ENahimicSetting value)
        {
        }

        public void GlobalStreamListChanged()
        {
        }

        public void ApplicationAdded(Guid appId)
        {
        }

        public void ApplicationRemoved(Guid appId)
        {
        }

        public void ApplicationSettingChanged(Guid appId, ENahimicSetting value)
        {
        }

        public void ApplicationStreamListChanged(Guid profileId)
        {
        }

        /// <summary>
        /// A profile change only resynchronizes which profile is selected; the list itself is not
        /// rebuilt.
        /// </summary>
        public void ProfileChanged(Guid profileId)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                UpdateSelectedProfile();
            }));
        }

        /// <summary>
        /// Forwards the setting change to SettingChanged subscribers on the dispatcher thread, with
        /// this control as sender.
        /// </summary>
        public void ProfileSettingChanged(Guid profileId, ENahimicSetting value)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                if (SettingChanged != null) SettingChanged(this, profileId, value);
            }));
        }
        #endregion
        private void ComboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
        }
    }
}
