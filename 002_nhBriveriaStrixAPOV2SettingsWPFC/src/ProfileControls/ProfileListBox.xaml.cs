/*
 * Shows the audio settings profiles in a list and keeps the list, the selected profile and the
 * current application's profile in step with the shared settings object. On load it opens the
 * default application, registers itself for change notifications and fills an observable
 * collection that the list box reads from. Unloading unregisters it. Picking an item stores it in
 * _profile and applies it to the application, and the add, delete and reset buttons act on that
 * stored profile. Notifications that reshape the list queue their work on the dispatcher before
 * touching the collection.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using NahimicSettingsControlLib;
using ZaldeNix.ProfileControls;

namespace ZaldeNix
{
    [TemplatePart(Name = "PART_ListBox", Type = typeof(ListBox))]
    public partial class ProfileListBox : UserControl, INSNotificationClient
    {
        public static readonly DependencyProperty ApplicationProperty = DependencyProperty.Register("Application", typeof(INSApplication), typeof(ProfileListBox),
            new PropertyMetadata(new PropertyChangedCallback(OnApplicationChanged)));

        public static readonly DependencyProperty ProfileNameProperty =
                               DependencyProperty.Register("ProfileName", typeof(string), typeof(ProfileListBox),
                              new PropertyMetadata(new PropertyChangedCallback(OnProfileNameChanged)));

        public static readonly DependencyProperty CurrentProfileIdProperty =
                               DependencyProperty.Register("CurrentProfileId", typeof(Guid), typeof(ProfileListBox));

        /// <summary>
        /// The constructor sets this collection as the ListBox's ItemsSource, so clearing and
        /// refilling it updates the list in place. Each reload rebuilds its items as new NSProfile
        /// wrappers.
        /// </summary>
        ObservableCollection<NSProfile> _profiles = new ObservableCollection<NSProfile>();
        /// <summary>
        /// Holds the profile last picked in the list or last matched by a ProfileAdded
        /// notification. It is null until one of those happens and again after a delete. The add,
        /// delete and reset handlers do nothing while it is null.
        /// </summary>
        NSProfile _profile = null;

        public ProfileListBox()
        {
            InitializeComponent();
            // Binding here, right after InitializeComponent, lets LoadProfiles fill the list
            // without touching ItemsSource again.
            PART_ListBox.ItemsSource = _profiles;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            INSApplication app = null;
            // Application is set before registering for notifications and loading profiles, so a
            // later SetProfile call has an application to target.
            NahimicSettingsControl.s_NahimicSettings.OpenDefaultApplication(out app);
            this.Application = app;

            INSNotificationClient client = this;
            NahimicSettingsControl.s_NahimicSettings.RegisterNotificationClient(ref client);
            LoadProfiles();
            UpdateSelectedProfile();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            INSNotificationClient client = this;
            NahimicSettingsControl.s_NahimicSettings.UnregisterNotificationClient(ref client);
        }

        void LoadProfiles()
        {

            // Clearing first means a reload never duplicates entries. The count is then read fresh
            // and each index from 0 to count-1 is fetched and wrapped. With 3 profiles, for
            // example, the list ends with 3 new items in the order GetProfile returns them.
            _profiles.Clear();
            int count = 0;
            NahimicSettingsControl.s_NahimicSettings.GetProfileCount(ref count);
            for (int i = 0; i < count; ++i)
            {
                INSProfile profile = null;
                NahimicSettingsControl.s_NahimicSettings.GetProfile(i, ref profile);
                _profiles.Add(new NSProfile(profile));
            }
        }

        void UpdateSelectedProfile()
        {
        }

        public NahimicSettingsControlLib.INSApplication Application
        {
            get { return (INSApplication)GetValue(ApplicationProperty); }
            set { SetValue(ApplicationProperty, value); }
        }

        public Guid CurrentProfileId
        {
            get { return (Guid)GetValue(CurrentProfileIdProperty); }
            set { SetValue(CurrentProfileIdProperty, value); }
        }

        public string ProfileName
        {
            get { return (string)GetValue(ProfileNameProperty); }
            set { SetValue(ProfileNameProperty, value); }
        }

        public Guid ProfileId
        {
            get { return _profile.ID; }
        }

        private static void OnApplicationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static void OnProfileNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }


        /// <summary>
        /// When the template supplies PART_ListBox it replaces the reference set by
        /// InitializeComponent; otherwise the existing reference stays.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ListBox listBox = this.GetTemplateChild("PART_ListBox") as ListBox;
            if (listBox != null)
            {
                PART_ListBox = listBox;
            }
            
            listBox = null;
        }

        void SetProfileOnApplication()
        {
            // A stored profile and an application are both needed; if either is missing, the call
            // is skipped without error.
            if (_profile != null && Application != null)
            {
                Application.SetProfile(_profile.INSProfile);
            }

        }


        #region INSNotificationClient Members

        public void ApplicationChanged(Guid appId)
        {
            System.Console.WriteLine("ProfileSelector ApplicationChanged");
            // BeginInvoke queues the reload on the control's dispatcher. WPF requires a collection
            // bound as ItemsSource to be changed on the thread that owns the control.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                LoadProfiles();
                UpdateSelectedProfile();
            }));
        }

        public void ProfileAdded(Guid profileId)
        {
            // The notification carries only an ID, so every profile is fetched and its ID compared
            // with profileId to find the new one.
            int count = 0;
            NahimicSettingsControl.s_NahimicSettings.GetProfileCount(ref count);
            for (int i = 0; i < count; ++i)
            {
                INSProfile profile = null;
                NahimicSettingsControl.s_NahimicSettings.GetProfile(i, ref profile);
				Guid id = Guid.Empty;
                profile.GetId(ref id);
                if (profileId == id)
                {
                    _profile = new NSProfile(profile);
                    System.Console.WriteLine("ProfileSelector ApplicationChanged");
                    // Only the ListBox selection is queued on the dispatcher; _profile is assigned
                    // just before, on the calling thread.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {
                        PART_ListBox.SelectedItem = _profile;
                    }));
                }
            }

        }


        public void ProfileRemoved(Guid profileId)
        {
            // The notification does not identify the list item that went, so the whole list is
            // rebuilt.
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

        public void ProfileChanged(Guid profileId)
        {
        }

        public void ProfileSettingChanged(Guid profileId, ENahimicSetting value)
        {
        }

        #endregion

        private void PART_ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only newly added items are examined. An item that is already the stored profile by
            // reference is skipped, so SetProfile is not called again for the same wrapper.
            var _selected = e.AddedItems;
            for (var i = 0; i < _selected.Count; ++i)
            {
                NSProfile profile = (NSProfile)_selected[i];
                if (!Object.ReferenceEquals(this._profile, profile))
                {
                    this._profile = profile;
                    SetProfileOnApplication();
                }
            }
        }

        private void PART_ListBox_AddClick(object sender, RoutedEventArgs e)
        {
            if (_profile != null)
            {
                INSProfile profile = null;
                // The duplicate is made from the selected profile's ID. The returned profile is
                // not used; the list is rebuilt instead.
                NahimicSettingsControl.s_NahimicSettings.DuplicateProfile(_profile.ID, out profile);
                LoadProfiles();
                UpdateSelectedProfile();
            }

        }

        private void PART_ListBox_DelClick(object sender, RoutedEventArgs e)
        {
            if (_profile != null)
            {
                NahimicSettingsControl.s_NahimicSettings.RemoveProfile(_profile.INSProfile);
                // The stored profile is cleared right after removal. The SetProfileOnApplication
                // call below then finds no profile and does not call SetProfile.
                _profile = null;
                LoadProfiles();
                UpdateSelectedProfile();
                SetProfileOnApplication();
            }

        }

        private void PART_ListBox_ResetClick(object sender, RoutedEventArgs e)
        {
            if (_profile != null)
            {
                bool bCanReset = false;
                // A reset is attempted only when the profile reports that it can be reset.
                _profile.INSProfile.CanBeReset(ref bCanReset);
                if (bCanReset)
                {
                    _profile.INSProfile.Reset();
                }
            }
        }


    }
}
