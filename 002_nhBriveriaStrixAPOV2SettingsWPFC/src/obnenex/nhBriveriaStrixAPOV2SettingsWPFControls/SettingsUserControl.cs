using ObnenexSettingsControlLib;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace ZaldeNix
{
    public class SettingsUserControl : UserControl
    {
        public static readonly DependencyProperty NSettingProperty = DependencyProperty.Register(
        "NSetting",
         typeof(EObnenexSetting),
        typeof(SettingsUserControl),
        new PropertyMetadata(EObnenexSetting.NS_PROPERTY_NONE, OnNSettingChanged, CoerceSetting));


        public static readonly DependencyProperty NSettingListProperty = DependencyProperty.Register(
        "NSettingList",
         typeof(ObnenexSettingEntryList),
        typeof(SettingsUserControl),
        new FrameworkPropertyMetadata(null, OnNSettingListChanged, CoerceSettingList),
        IsValidSettingList);



        public static readonly DependencyProperty NSProfileIdProperty = DependencyProperty.Register(
        "NSProfileId",
         typeof(Guid),
        typeof(SettingsUserControl),
        new FrameworkPropertyMetadata(DefaultProfileId, OnNSProfileIdChanged, CoerceNSProfileId));

        public static readonly DependencyProperty NSApplicationNameProperty = DependencyProperty.Register(
        "NSApplicationName",
         typeof(string),
        typeof(SettingsUserControl),
        new FrameworkPropertyMetadata("Default", OnNSApplicationNameChanged, CoerceNSApplicationName));

        public static readonly DependencyProperty NSDeviceIdProperty = DependencyProperty.Register(
        "NSDeviceId",
         typeof(Guid),
        typeof(SettingsUserControl),
        new FrameworkPropertyMetadata(Guid.Empty, OnNSDeviceIdChanged, CoerceNSDeviceId));

        public static Guid DefaultProfileId
        {
            get
            {
                INSProfile pProfile = null;
                ObnenexSettingsControl.s_ObnenexSettings.OpenDefaultProfile(out pProfile);

                Guid id = Guid.Empty;
                pProfile.GetId(ref id);

                return id;
            }
        }

        private static void OnNSettingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var user = d as SettingsUserControl;

            EObnenexSettingSource ES = default(EObnenexSettingSource);
            ObnenexSettingsControl.s_ObnenexSettings.GetSettingSource(user.NSetting, ref ES);
            if (ES == EObnenexSettingSource.NS_SETTING_SOURCE_DEVICE_EXPERT && user.SettingsHandler.GetType() != typeof(ZaldeNix.SettingsHandlerExpert))
                user.SwitchToExpertHandler();

            user.SettingsHandler.UpdateInternalSettings();
        }




        public ObnenexSettingsControlLib.EObnenexSetting NSetting
        {
            get { return (EObnenexSetting)GetValue(NSettingProperty); }
            set { SetValue(NSettingProperty, value); }
        }

        public ObnenexSettingEntryList NSettingList
        {
            get { return (ObnenexSettingEntryList)GetValue(NSettingListProperty); }
            set { SetValue(NSettingListProperty, value); }
        }

        public Guid NSProfileId
        {
            get { return (Guid)GetValue(NSProfileIdProperty); }
            set { SetValue(NSProfileIdProperty, value); }
        }

        public string NSApplicationName
        {
            get { return (string)GetValue(NSApplicationNameProperty); }
            set { SetValue(NSApplicationNameProperty, value); }
        }

        public Guid NSDeviceId
        {
            get { return (Guid)GetValue(NSDeviceIdProperty); }
            set { SetValue(NSDeviceIdProperty, value); }
        }

        public SettingsHandler SettingsHandler
        {
            get;
            internal set;
        }

        public SettingsUserControl()
            : base()
        {
            this.Init(false);
        }

        public SettingsUserControl(bool bExpertMode)
            : base()
        {
            this.Init(bExpertMode);
        }

        void Init(bool bExpertMode)
        {
            Type UIType = bExpertMode ? typeof(SettingsHandlerExpert) : typeof(SettingsHandler);
            this.SettingsHandler = (SettingsHandler)Activator.CreateInstance(UIType, new object[] { this });

            Loaded += SettingsUserControl_Loaded;
        }

        ~SettingsUserControl()
        {
            Loaded -= SettingsUserControl_Loaded;
        }

        internal void SwitchToExpertHandler()
        {
            Type UIType = typeof(SettingsHandlerExpert);
            this.SettingsHandler = (SettingsHandler)Activator.CreateInstance(UIType, new object[] { this });
        }
        private void SettingsUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Dispatcher.ShutdownStarted += Dispatcher_ShutdownStarted;

            this.SettingsHandler.Initialize();
        }

        private void Dispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            this.OnShutdown();
            Dispatcher.ShutdownStarted -= Dispatcher_ShutdownStarted;

            this.SettingsHandler.Uninitialize();
        }

        protected virtual void OnShutdown()
        {

        }

        public virtual void Notify(EObnenexSetting eSetting)
        {
        }

        #region NSSetting handling members




        static object CoerceSetting(DependencyObject d, object value)
        {
            var user = d as SettingsUserControl;
            if (user.NSettingList != null) return EObnenexSetting.NS_PROPERTY_NONE;
            return value;
        }

        #region NSettingList handling members


        static void OnNSettingListChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var user = d as SettingsUserControl;

            EObnenexSettingSource ES = default(EObnenexSettingSource);
            ObnenexSettingsControl.s_ObnenexSettings.GetSettingSource(user.NSettingList[0].NSetting, ref ES);
            if (ES == EObnenexSettingSource.NS_SETTING_SOURCE_DEVICE_EXPERT && user.SettingsHandler.GetType() != typeof(ZaldeNix.SettingsHandlerExpert))
                user.SwitchToExpertHandler();

            user.SettingsHandler.UpdateInternalSettings();
        }

        static object CoerceSettingList(DependencyObject d, object value)
        {
            var user = d as SettingsUserControl;
            if (user.NSetting != EObnenexSetting.NS_PROPERTY_NONE) return null;
            if (value != null)
            {
                var list = (ObservableCollection<ObnenexSettingEntry>)value;
                if (list.Count == 0) return null;
            }


            return value;
        }

        private static bool IsValidSettingList(object value)
        {
            if (value == null) return true;
            var list = (ObservableCollection<ObnenexSettingEntry>)value;
            var firstSettingSource = EObnenexSettingSource.NS_SETTING_SOURCE_BOTH;
            var currentSettingSource = EObnenexSettingSource.NS_SETTING_SOURCE_BOTH;

            foreach (var setting in list)
            {
                ObnenexSettingsControl.s_ObnenexSettings.GetSettingSource(setting.NSetting, ref currentSettingSource);
                if (currentSettingSource != firstSettingSource && firstSettingSource != EObnenexSettingSource.NS_SETTING_SOURCE_BOTH)
                {
                    return false;
                }
                firstSettingSource = currentSettingSource;
            }

            return true;
        }

        static void OnNSProfileIdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var user = d as SettingsUserControl;
            user.SettingsHandler.UpdateProfile((Guid)e.NewValue);
        }

        static object CoerceNSProfileId(DependencyObject d, object value)
        {
            var user = d as SettingsUserControl;
            if (user.SettingsHandler.ENSettingSource != EObnenexSettingSource.NS_SETTING_SOURCE_PROFILE
                && user.SettingsHandler.ENSettingSource != EObnenexSettingSource.NS_SETTING_SOURCE_BOTH)
            {
                return DefaultProfileId;
            }

            return value;
        }

        static void OnNSApplicationNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var user = d as SettingsUserControl;
            user.SettingsHandler.UpdateApplication((string)e.NewValue);
        }

        static object CoerceNSApplicationName(DependencyObject d, object value)
        {
            var user = d as SettingsUserControl;
            if (user.SettingsHandler.ENSettingSource != EObnenexSettingSource.NS_SETTING_SOURCE_APPLICATION && user.SettingsHandler.ENSettingSource != EObnenexSettingSource.NS_SETTING_SOURCE_BOTH)
                return "Default";
            return value;
        }

        static void OnNSDeviceIdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var user = d as SettingsUserControl;
            user.SettingsHandler.UpdateDevice((Guid)e.NewValue);
        }

        static object CoerceNSDeviceId(DependencyObject d, object value)
        {
            var user = d as SettingsUserControl;
            if (user.SettingsHandler.ENSettingSource != EObnenexSettingSource.NS_SETTING_SOURCE_DEVICE_EXPERT && user.SettingsHandler.ENSettingSource != EObnenexSettingSource.NS_SETTING_SOURCE_BOTH)
                return Guid.Empty;
            return value;
        }

        #endregion

        #endregion

    }
}
