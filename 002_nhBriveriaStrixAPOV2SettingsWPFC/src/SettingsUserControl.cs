/*
 * Base control for setting editors. It exposes which setting or list of settings it edits and
 * which profile, application or device the value belongs to, and forwards changes to a
 * SettingsHandler created in the constructor. A setting whose source is the device switches the
 * control to the expert handler. NSetting and NSettingList coerce each other so that at most one
 * is active. The profile, application and device properties fall back to defaults unless the
 * handler's setting source matches them or is automatic.
 */
using NahimicSettingsControlLib;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace ZaldeNix
{
    public class SettingsUserControl : UserControl
    {
        /// <summary>
        /// Defaults to cNSettingNone, and CoerceSetting forces it back to that value while
        /// NSettingList is set.
        /// </summary>
        public static readonly DependencyProperty NSettingProperty = DependencyProperty.Register(
        "NSetting",
         typeof(ENahimicSetting),
        typeof(SettingsUserControl),
        new PropertyMetadata(ENahimicSetting.cNSettingNone, OnNSettingChanged, CoerceSetting));


        /// <summary>
        /// IsValidSettingList rejects a list that mixes setting sources before coercion runs, and
        /// the coerce callback turns an empty list into null.
        /// </summary>
        public static readonly DependencyProperty NSettingListProperty = DependencyProperty.Register(
        "NSettingList",
         typeof(NahimicSettingEntryList),
        typeof(SettingsUserControl),
        new FrameworkPropertyMetadata(null, OnNSettingListChanged, CoerceSettingList),
        IsValidSettingList);



        /// <summary>
        /// The default comes from DefaultProfileId once, when the static fields are initialized. It
        /// is the default profile's ID at that moment, not when each control is created.
        /// </summary>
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

        /// <summary>
        /// Each read opens the default profile through the settings object and reads its ID; the
        /// result is not cached.
        /// </summary>
        public static Guid DefaultProfileId
        {
            get
            {
                INSProfile pProfile = null;
                NahimicSettingsControl.s_NahimicSettings.OpenDefaultProfile(out pProfile);

                Guid id = Guid.Empty;
                pProfile.GetId(ref id);

                return id;
            }
        }

        /// <summary>
        /// Looks up where the new setting comes from. A device-sourced setting needs the expert
        /// handler, so the handler is replaced before it refreshes its internal settings.
        /// </summary>
        private static void OnNSettingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var user = d as SettingsUserControl;

            ENahimicSettingSource ES = default(ENahimicSettingSource);
            NahimicSettingsControl.s_NahimicSettings.GetSettingSource(user.NSetting, ref ES);
            if (ES == ENahimicSettingSource.cNSettingSourceDevice && user.SettingsHandler.GetType() != typeof(ZaldeNix.SettingsHandlerExpert))
                user.SwitchToExpertHandler();

            user.SettingsHandler.UpdateInternalSettings();
        }




        public NahimicSettingsControlLib.ENahimicSetting NSetting
        {
            get { return (ENahimicSetting)GetValue(NSettingProperty); }
            set { SetValue(NSettingProperty, value); }
        }

        public NahimicSettingEntryList NSettingList
        {
            get { return (NahimicSettingEntryList)GetValue(NSettingListProperty); }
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

        /// <summary>
        /// The handler is created in the constructor because every property-changed and coerce
        /// callback below dereferences SettingsHandler.
        /// </summary>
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
            // The handler type is chosen at run time and built with this control as its only
            // constructor argument.
            Type UIType = bExpertMode ? typeof(SettingsHandlerExpert) : typeof(SettingsHandler);
            this.SettingsHandler = (SettingsHandler)Activator.CreateInstance(UIType, new object[] { this });

            Loaded += SettingsUserControl_Loaded;
        }

        ~SettingsUserControl()
        {
            Loaded -= SettingsUserControl_Loaded;
        }

        /// <summary>
        /// Replaces the handler outright; the old handler is not uninitialized here.
        /// </summary>
        internal void SwitchToExpertHandler()
        {
            Type UIType = typeof(SettingsHandlerExpert);
            this.SettingsHandler = (SettingsHandler)Activator.CreateInstance(UIType, new object[] { this });
        }
        private void SettingsUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Removing the handler before adding it keeps a single subscription when Loaded fires
            // more than once.
            Dispatcher.ShutdownStarted -= Dispatcher_ShutdownStarted;
            Dispatcher.ShutdownStarted += Dispatcher_ShutdownStarted;

            // Calling Uninitialize then Initialize resets the handler on every load, including a
            // handler swapped in by SwitchToExpertHandler.
            this.SettingsHandler.Uninitialize();
            this.SettingsHandler.Initialize();
        }

        private void Dispatcher_ShutdownStarted(object sender, EventArgs e)
        {
            this.OnShutdown();
            Dispatcher.ShutdownStarted -= Dispatcher_ShutdownStarted;

            this.SettingsHandler.Uninitialize();
        }

        /// <summary>
        /// Hook for derived controls. It runs at dispatcher shutdown before the handler is
        /// uninitialized.
        /// </summary>
        protected virtual void OnShutdown()
        {

        }

        public virtual void Notify(ENahimicSetting eSetting)
        {
        }

        #region NSSetting handling members




        /// <summary>
        /// Keeps NSetting and NSettingList exclusive: while a list is present, the single setting
        /// reads as cNSettingNone.
        /// </summary>
        static object CoerceSetting(DependencyObject d, object value)
        {
            var user = d as SettingsUserControl;
            if (user.NSettingList != null) return ENahimicSetting.cNSettingNone;
            return value;
        }

        #region NSettingList handling members


        static void OnNSettingListChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var user = d as SettingsUserControl;

            ENahimicSettingSource ES = default(ENahimicSettingSource);
            if (user.NSettingList != null)
                NahimicSettingsControl.s_NahimicSettings.GetSettingSource(user.NSettingList[0].NSetting, ref ES);
            if (ES == ENahimicSettingSource.cNSettingSourceDevice && user.SettingsHandler.GetType() != typeof(ZaldeNix.SettingsHandlerExpert))
                user.SwitchToExpertHandler();

            user.SettingsHandler.UpdateInternalSettings();
        }

        static object CoerceSettingList(DependencyObject d, object value)
        {
            var user = d as SettingsUserControl;
            // A single setting that is already chosen wins, and the list is coerced to null. An
            // empty list is also treated as no list.
            if (user.NSetting != ENahimicSetting.cNSettingNone) return null;
            if (value != null)
            {
                var list = (ObservableCollection<NahimicSettingEntry>)value;
                if (list.Count == 0) return null;
            }


            return value;
        }

        private static bool IsValidSettingList(object value)
        {
            if (value == null) return true;
            var list = (ObservableCollection<NahimicSettingEntry>)value;
            // Each entry's source is compared with the previous entry's, except after an entry
            // whose source is automatic. For example, sources Profile then Profile pass, while
            // Profile then Device fail.
            var firstSettingSource = ENahimicSettingSource.cNSettingSourceAuto;
            var currentSettingSource = ENahimicSettingSource.cNSettingSourceAuto;

            foreach (var setting in list)
            {
                NahimicSettingsControl.s_NahimicSettings.GetSettingSource(setting.NSetting, ref currentSettingSource);
                if (currentSettingSource != firstSettingSource && firstSettingSource != ENahimicSettingSource.cNSettingSourceAuto)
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
            // The handler receives the profile ID after coercion.
            user.SettingsHandler.UpdateProfile((Guid)e.NewValue);
        }

        /// <summary>
        /// Unless the source is profile or automatic, the profile ID is forced to the default
        /// profile's ID, so a bound value is ignored.
        /// </summary>
        static object CoerceNSProfileId(DependencyObject d, object value)
        {
            var user = d as SettingsUserControl;
            if (user.SettingsHandler.ENSettingSource != ENahimicSettingSource.cNSettingSourceProfile
                && user.SettingsHandler.ENSettingSource != ENahimicSettingSource.cNSettingSourceAuto)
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

        /// <summary>
        /// The same rule applies to the application name: unless the source is application or
        /// automatic, it reads as "Default".
        /// </summary>
        static object CoerceNSApplicationName(DependencyObject d, object value)
        {
            var user = d as SettingsUserControl;
            if (user.SettingsHandler.ENSettingSource != ENahimicSettingSource.cNSettingSourceApplication && user.SettingsHandler.ENSettingSource != ENahimicSettingSource.cNSettingSourceAuto)
                return "Default";
            return value;
        }

        static void OnNSDeviceIdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var user = d as SettingsUserControl;
            user.SettingsHandler.UpdateDevice((Guid)e.NewValue);
        }

        /// <summary>
        /// The device ID reads as Guid.Empty unless the source is device or automatic.
        /// </summary>
        static object CoerceNSDeviceId(DependencyObject d, object value)
        {
            var user = d as SettingsUserControl;
            if (user.SettingsHandler.ENSettingSource != ENahimicSettingSource.cNSettingSourceDevice && user.SettingsHandler.ENSettingSource != ENahimicSettingSource.cNSettingSourceAuto)
                return Guid.Empty;
            return value;
        }

        #endregion

        #endregion

    }
}
