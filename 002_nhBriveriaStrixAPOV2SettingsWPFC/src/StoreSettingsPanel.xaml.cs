/*
 * A WPF panel that lists the settings of one settings store as rows. Each row shows the setting's
 * enum name and an editor control chosen by the value type. NSettingSource selects the store: the
 * control's own store for None, an application opened from NSApplicationName, a profile opened
 * from NSProfileId, or a device opened through the expert control from NSDeviceId. Loading the
 * panel, or changing any of these dependency properties or NSTarget, reopens the target and
 * rebuilds the rows through UpdateInternalSettings. Only enabled settings that have no class and a
 * capture, none or render device are shown, further filtered by NSTarget. Each editor receives the
 * setting id, plus the profile or device id when the source needs one.
 */
using NahimicSettingsControlLib;
using NahimicSettingsControlExpertLib;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ZaldeNix
{
    [TemplatePart(Name = "PART_StoreSettingsPanel", Type = typeof(StackPanel))]
    public partial class StoreSettingsPanel : UserControl
    {
        /// <summary>
        /// The opened targets. Each is null until it is opened, or when opening fails.
        /// </summary>
        private NahimicSettingsControlLib.INSApplication _NSApplication = null;
        private NahimicSettingsControlLib.INSProfile _NSProfile = null;
        private NahimicSettingsControlExpertLib.INSDevice _NSDevice = null;

        /// <summary>
        /// Copy of NSettingSource taken at the start of every rebuild. The coerce callbacks read
        /// this copy, so they use the source from the last rebuild, which is Auto before the first
        /// one.
        /// </summary>
        private ENahimicSettingSource _ENSettingSource = ENahimicSettingSource.cNSettingSourceAuto;
        private string _NSApplicationName = "Default";
        private Guid _NSProfileGUID = Guid.Empty;
        private Guid _NSDeviceGUID = Guid.Empty;

        /// <summary>
        /// A new source means a different store, so the rows are rebuilt.
        /// </summary>
        private static void OnNSettingSourceChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            StoreSettingsPanel obj = (StoreSettingsPanel)d;
            obj.UpdateInternalSettings();
        }

        /// <summary>
        /// Passes the value through unchanged.
        /// </summary>
        private static object CoerceSettingSource(DependencyObject d, object value)
        {
            return value;
        }

        /// <summary>
        /// Null is accepted. Any value outside the five listed members is rejected, so SetValue
        /// with such a value raises ArgumentException.
        /// </summary>
        private static bool IsValidNSettingSource(object value)
        {
            if (value == null)
                return true;

            ENahimicSettingSource eNSettingSource = (ENahimicSettingSource)value;
            switch (eNSettingSource)
            {
                case ENahimicSettingSource.cNSettingSourceNone:
                case ENahimicSettingSource.cNSettingSourceDevice:
                case ENahimicSettingSource.cNSettingSourceApplication:
                case ENahimicSettingSource.cNSettingSourceProfile:
                case ENahimicSettingSource.cNSettingSourceAuto:
                    return true;
            }
            return false;
        }
        #region NSettingSource
        /// <summary>
        /// The default is Auto, for which UpdateInternalSettings builds nothing.
        /// </summary>
        public static readonly DependencyProperty NSettingSourceProperty = DependencyProperty.Register("NSettingSource",
            typeof(ENahimicSettingSource),
            typeof(StoreSettingsPanel),
            new PropertyMetadata(ENahimicSettingSource.cNSettingSourceAuto, OnNSettingSourceChanged, CoerceSettingSource),
            new ValidateValueCallback(IsValidNSettingSource));


        public ENahimicSettingSource NSettingSource
        {
            get { return (ENahimicSettingSource)GetValue(NSettingSourceProperty); }
            set { SetValue(NSettingSourceProperty, value); }
        }
        #endregion

        #region NSProfileId
        /// <summary>
        /// Receives the coerced value, then reopens the profile and rebuilds the rows.
        /// </summary>
        private static void OnNSProfileIdChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            StoreSettingsPanel obj = (StoreSettingsPanel)d;
            obj.UpdateProfileData((Guid)e.NewValue);
        }

        /// <summary>
        /// Keeps the id only when the cached source is Profile or Auto. Otherwise it stores
        /// Guid.Empty; for example, with an Application source, setting an id X leaves Guid.Empty.
        /// Coercion runs when the id is set, and the source-change callback does not run it again.
        /// </summary>
        private static object CoerceNSProfileId(DependencyObject d, object value)
        {
            StoreSettingsPanel obj = (StoreSettingsPanel)d;
            if (obj._ENSettingSource == ENahimicSettingSource.cNSettingSourceProfile ||
                obj._ENSettingSource == ENahimicSettingSource.cNSettingSourceAuto)
            {
                return value;
            }
            return Guid.Empty;
        }

        /// <summary>
        /// WPF does not raise the changed callback for the default value, so the default profile is
        /// opened by the Loaded handler instead.
        /// </summary>
        public static readonly DependencyProperty NSProfileIdProperty = DependencyProperty.Register("NSProfileId",
            typeof(Guid),
            typeof(StoreSettingsPanel),
            new FrameworkPropertyMetadata(SettingsUserControl.DefaultProfileId, OnNSProfileIdChanged, CoerceNSProfileId));


        public Guid NSProfileId
        {
            get { return (Guid)GetValue(NSProfileIdProperty); }
            set { SetValue(NSProfileIdProperty, value); }
        }
        #endregion

        #region NSTarget
        /// <summary>
        /// NSTarget only affects which rows pass the device filter, so the rows are rebuilt.
        /// </summary>
        private static void OnNSTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            StoreSettingsPanel obj = (StoreSettingsPanel)d;
            obj.UpdateInternalSettings();
        }

        /// <summary>
        /// The default NotAssigned disables the target filter and shows capture, none and render
        /// settings.
        /// </summary>
        public static readonly DependencyProperty NSTargetProperty = DependencyProperty.Register("NSTarget",
            typeof(ENahimicSettingDevice),
            typeof(StoreSettingsPanel),
            new PropertyMetadata(ENahimicSettingDevice.cNSettingDeviceNotAssigned, new PropertyChangedCallback(OnNSTargetChanged)));

        public ENahimicSettingDevice NSTarget
        {
            get { return (ENahimicSettingDevice)GetValue(NSTargetProperty); }
            set { SetValue(NSTargetProperty, value); }
        }
        #endregion

        #region NSApplicationName
        private static void OnNSApplicationNameChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            StoreSettingsPanel obj = (StoreSettingsPanel)d;
            obj.OnApplicationChanged((string)e.NewValue);
        }

        /// <summary>
        /// Keeps the name only for an Application or Auto cached source. Any other source yields
        /// "Default".
        /// </summary>
        private static object CoerceNSApplicationName(
            DependencyObject d, object value)
        {
            StoreSettingsPanel obj = (StoreSettingsPanel)d;
            if (obj._ENSettingSource == ENahimicSettingSource.cNSettingSourceApplication ||
                 obj._ENSettingSource == ENahimicSettingSource.cNSettingSourceAuto)
            {
                return value;
            }
            return "Default";
        }

        /// <summary>
        /// The Loaded handler opens the device and the profile but not the application. The
        /// application is therefore opened only when NSApplicationName receives a value different
        /// from its current one.
        /// </summary>
        public static readonly DependencyProperty NSApplicationNameProperty =
            DependencyProperty.Register("NSApplicationName",
            typeof(string),
            typeof(StoreSettingsPanel),
            new FrameworkPropertyMetadata("Default", OnNSApplicationNameChanged, CoerceNSApplicationName));

        public string NSApplicationName
        {
            get { return (string)GetValue(NSApplicationNameProperty); }
            set { SetValue(NSApplicationNameProperty, value); }
        }
        #endregion

        #region NSDeviceId
        private static void OnNSDeviceIdChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            StoreSettingsPanel obj = (StoreSettingsPanel)d;
            obj.UpdateDeviceData((Guid)e.NewValue);
        }

        /// <summary>
        /// Keeps the id only for a Device or Auto cached source. Any other source yields
        /// Guid.Empty.
        /// </summary>
        private static object CoerceNSDeviceId(DependencyObject d, object value)
        {
            StoreSettingsPanel obj = (StoreSettingsPanel)d;
            if (obj._ENSettingSource == ENahimicSettingSource.cNSettingSourceDevice ||
                    obj._ENSettingSource == ENahimicSettingSource.cNSettingSourceAuto)
            {
                return value;
            }
            return Guid.Empty;
        }

        public static readonly DependencyProperty NSDeviceIdProperty = DependencyProperty.Register("NSDeviceId",
            typeof(Guid),
            typeof(StoreSettingsPanel),
            new FrameworkPropertyMetadata(Guid.Empty, OnNSDeviceIdChanged, CoerceNSDeviceId));

        public Guid NSDeviceId
        {
            get { return (Guid)GetValue(NSDeviceIdProperty); }
            set { SetValue(NSDeviceIdProperty, value); }
        }
        #endregion

        public StoreSettingsPanel()
        {
            InitializeComponent();
        }


        /// <summary>
        /// The changed callbacks do not run for default values, so the device and the profile are
        /// opened here from the current property values. Each of these calls also rebuilds the
        /// rows, so loading rebuilds the panel three times.
        /// </summary>
        private void NahimicSettingsBaseControl_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateDeviceData(this.NSDeviceId);
            UpdateProfileData(this.NSProfileId);
            UpdateInternalSettings();
        }

        private void NahimicSettingsBaseControl_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// When the profile cannot be opened, the id becomes Guid.Empty. SetSettingtoUserControl
        /// later passes that id to the editors.
        /// </summary>
        private void UpdateProfileData(Guid profileId)
        {
            _NSProfileGUID = profileId;
            _NSProfile = null;
            NahimicSettingsControl.s_NahimicSettings.OpenProfile(profileId, out _NSProfile);
            if (_NSProfile == null)
            {
                _NSProfileGUID = Guid.Empty;
            }
            UpdateInternalSettings();
        }

        /// <summary>
        /// On failure only the name reverts to "Default". No fallback application is opened, so
        /// _NSApplication stays null and an Application source then yields no store.
        /// </summary>
        private void OnApplicationChanged(string applicationName)
        {
            _NSApplicationName = applicationName;
            _NSApplication = null;
            NahimicSettingsControl.s_NahimicSettings.OpenApplication(applicationName, ref _NSApplication);
            if (_NSApplication == null)
            {
                _NSApplicationName = "Default";
            }
            UpdateInternalSettings();
        }

        /// <summary>
        /// Devices are opened through the expert control. On failure the id becomes Guid.Empty.
        /// </summary>
        private void UpdateDeviceData(Guid deviceId)
        {
            _NSDeviceGUID = deviceId;
            _NSDevice = null;
            NahimicSettingsControlExpert.s_NahimicSettings.OpenDevice(deviceId, ref _NSDevice);
            if (_NSDevice == null)
            {
                _NSDeviceGUID = Guid.Empty;
            }
            UpdateInternalSettings();
        }

        /// <summary>
        /// The source is copied first so that GetStore, SetSettingtoUserControl and the coerce
        /// callbacks all read the same value. For Auto the method returns before clearing, so any
        /// existing rows stay. Otherwise the panel is cleared before the store is fetched, so a
        /// null store leaves it empty.
        /// </summary>
        private void UpdateInternalSettings()
        {
            _ENSettingSource = NSettingSource;
            if (_ENSettingSource == ENahimicSettingSource.cNSettingSourceAuto)
            {
                return;
            }
            try
            {
                PART_StoreSettingsPanel.Children.Clear();
                NahimicSettingsControlLib.INSStore nsStore = GetStore();
                if (nsStore != null)
                {
                    int iCount;
                    // A count of zero or less adds no rows.
                    nsStore.GetSettingCount(out iCount);
                    if (iCount > 0)
                    {
                        for (int i = 0; i < iCount; i++)
                        {
                            bool bState = false;
                            INSSetting nsSetting = null;
                            ENahimicSetting eNahimicSetting = ENahimicSetting.cNSettingNone;
                            ENahimicSettingType eNahimicSettingType = ENahimicSettingType.cNSettingTypeNone;
                            ENahimicSettingClass eNahimicSettingClass = ENahimicSettingClass.cNSettingClassNone;
                            ENahimicSettingDevice eNahimicSettingDevice = ENahimicSettingDevice.cNSettingDeviceNotAssigned;

                            // Reads the setting at index i, then queries its id, value type,
                            // state, class and device through ref arguments.
                            nsStore.GetSetting(i, ref nsSetting);
                            nsSetting.GetSetting(ref eNahimicSetting);
                            nsSetting.GetType(ref eNahimicSettingType);
                            nsSetting.GetState(ref bState);
                            nsSetting.GetClass(ref eNahimicSettingClass);
                            nsSetting.GetDevice(ref eNahimicSettingDevice);
                            // Only settings whose state is true and whose class is None are shown.
                            if (bState && eNahimicSettingClass == ENahimicSettingClass.cNSettingClassNone)
                            {
                                if (eNahimicSettingDevice == ENahimicSettingDevice.cNSettingDeviceCapture ||
                                     eNahimicSettingDevice == ENahimicSettingDevice.cNSettingDeviceNone ||
                                     eNahimicSettingDevice == ENahimicSettingDevice.cNSettingDeviceRender)
                                {
                                    // A NotAssigned target shows all three device kinds; any other
                                    // target must match exactly. For example, with NSTarget set to
                                    // Render, a Capture setting is skipped.
                                    if (NSTarget == ENahimicSettingDevice.cNSettingDeviceNotAssigned ||
                                        eNahimicSettingDevice == NSTarget)
                                    {
                                        // Only these five value types produce a row. Settings of
                                        // any other type are skipped without a row.
                                        switch (eNahimicSettingType)
                                        {
                                            case ENahimicSettingType.cNSettingValueTypeBoolean:
                                            case ENahimicSettingType.cNSettingValueTypeString:
                                            case ENahimicSettingType.cNSettingValueTypeInteger:
                                            case ENahimicSettingType.cNSettingValueTypeString_Hexa:
                                            case ENahimicSettingType.cNSettingValueTypeFloat_Array:
                                                {
                                                    TextBlock txtBlockSetting = new TextBlock();
                                                    txtBlockSetting.Text = eNahimicSetting.ToString();
                                                    // A NaN width lets the TextBlock size itself to its
                                                    // text.
                                                    txtBlockSetting.Width = double.NaN;
                                                    txtBlockSetting.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;


                                                    // Two ColumnDefinitions with the default star width
                                                    // split the row evenly: the name goes in column 0
                                                    // and the editor in column 1.
                                                    Grid gridContainer = new Grid();
                                                    ColumnDefinition col1 = new ColumnDefinition();
                                                    ColumnDefinition col2 = new ColumnDefinition();

                                                    gridContainer.ColumnDefinitions.Add(col1);
                                                    gridContainer.ColumnDefinitions.Add(col2);

                                                    gridContainer.Children.Add(txtBlockSetting);
                                                    Grid.SetColumn(txtBlockSetting, 0);


                                                    switch (eNahimicSettingType)
                                                    {
                                                        case ENahimicSettingType.cNSettingValueTypeBoolean:
                                                            bool bValue = false;
                                                            nsSetting.GetBoolSetting(out bValue);
                                                            // Each editor first receives its setting through
                                                            // SetSettingtoUserControl and is then placed in
                                                            // column 1 of the row.
                                                            NahimicSettingsOnOff nsOnOff = new NahimicSettingsOnOff(true);
                                                            SetSettingtoUserControl(nsOnOff, eNahimicSetting);
                                                            nsOnOff.Width = double.NaN;
                                                            nsOnOff.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                                                            gridContainer.Children.Add(nsOnOff);
                                                            Grid.SetColumn(nsOnOff, 1);
                                                            break;
                                                        // Hex strings, integers and strings all use
                                                        // NahimicSettingsTextBox. Only float arrays use
                                                        // FloatArrayControl, and no width is set for it.
                                                        case ENahimicSettingType.cNSettingValueTypeString_Hexa:
                                                            NahimicSettingsTextBox nsTxtStrHexa = new NahimicSettingsTextBox(true);
                                                            SetSettingtoUserControl(nsTxtStrHexa, eNahimicSetting);
                                                            nsTxtStrHexa.Width = double.NaN;
                                                            nsTxtStrHexa.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                                                            gridContainer.Children.Add(nsTxtStrHexa);
                                                            Grid.SetColumn(nsTxtStrHexa, 1);
                                                            break;
                                                        case ENahimicSettingType.cNSettingValueTypeInteger:
                                                            NahimicSettingsTextBox nsTxtboxInt = new NahimicSettingsTextBox(true);
                                                            SetSettingtoUserControl(nsTxtboxInt, eNahimicSetting);
                                                            nsTxtboxInt.Width = double.NaN;
                                                            nsTxtboxInt.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                                                            gridContainer.Children.Add(nsTxtboxInt);
                                                            Grid.SetColumn(nsTxtboxInt, 1);
                                                            break;
                                                        case ENahimicSettingType.cNSettingValueTypeString:
                                                            NahimicSettingsTextBox nsTxtboxStr = new NahimicSettingsTextBox(true);
                                                            SetSettingtoUserControl(nsTxtboxStr, eNahimicSetting);
                                                            nsTxtboxStr.Width = double.NaN;
                                                            nsTxtboxStr.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                                                            gridContainer.Children.Add(nsTxtboxStr);
                                                            Grid.SetColumn(nsTxtboxStr, 1);
                                                            break;
                                                        case ENahimicSettingType.cNSettingValueTypeFloat_Array:
                                                            FloatArrayControl nsTxtFloatArray = new FloatArrayControl();
                                                            SetSettingtoUserControl(nsTxtFloatArray, eNahimicSetting);
                                                            nsTxtFloatArray.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                                                            gridContainer.Children.Add(nsTxtFloatArray);
                                                            Grid.SetColumn(nsTxtFloatArray, 1);
                                                            break;
                                                    }
                                                    // The row is added only after its editor has been
                                                    // placed, so rows appear in store index order.
                                                    PART_StoreSettingsPanel.Children.Add(gridContainer);
                                                }
                                                break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Runtime.InteropServices.COMException exception)
            {
                // A COMException anywhere in the enumeration ends the rebuild. Rows added before
                // the failure stay, and the message is written to the console.
                System.Console.Out.WriteLine("Error ! Not supported settings: " + exception.Message);
            }

        }

        /// <summary>
        /// Unlike SettingsHandler.GetStore, this version does not fall back to a default
        /// application or profile: a null target gives a null store. A source not listed here, such
        /// as Auto, also returns null. The device store comes from the expert library and is
        /// assigned directly to the standard INSStore variable.
        /// </summary>
        private NahimicSettingsControlLib.INSStore GetStore()
        {
            NahimicSettingsControlLib.INSStore nsStore = null;
            switch (_ENSettingSource)
            {
                case ENahimicSettingSource.cNSettingSourceNone:
                    NahimicSettingsControl.s_NahimicSettings.OpenStore(out nsStore);
                    break;
                case ENahimicSettingSource.cNSettingSourceApplication:
                    if (_NSApplication != null)
                    {
                        _NSApplication.OpenStore(ref nsStore);
                    }
                    break;
                case ENahimicSettingSource.cNSettingSourceProfile:
                    if (_NSProfile != null)
                    {
                        _NSProfile.OpenStore(ref nsStore);
                    }
                    break;
                case ENahimicSettingSource.cNSettingSourceDevice:
                    NahimicSettingsControlExpertLib.INSStore nsDeviceStore = null;
                    if (_NSDevice != null)
                    {
                        _NSDevice.OpenStore(out nsDeviceStore);
                    }
                    nsStore = nsDeviceStore;
                    break;
            }
            return nsStore;
        }


        /// <summary>
        /// Every listed source sets the editor's NSetting. A Profile source also passes the profile
        /// id, and a Device source passes the device id. An Application source passes no
        /// application name, and an Auto source sets nothing.
        /// </summary>
        private void SetSettingtoUserControl(SettingsUserControl nsUserControl, ENahimicSetting eSetting)
        {
            switch (_ENSettingSource)
            {
                case ENahimicSettingSource.cNSettingSourceNone:
                    nsUserControl.NSetting = eSetting;
                    break;
                case ENahimicSettingSource.cNSettingSourceApplication:
                    nsUserControl.NSetting = eSetting;
                    break;
                case ENahimicSettingSource.cNSettingSourceProfile:
                    nsUserControl.NSetting = eSetting;
                    nsUserControl.NSProfileId = _NSProfileGUID;
                    break;
                case ENahimicSettingSource.cNSettingSourceDevice:
                    nsUserControl.NSetting = eSetting;
                    nsUserControl.NSDeviceId = _NSDeviceGUID;
                    break;
            }
        }

        /// <summary>
        /// Replaces PART_StoreSettingsPanel only when the applied template supplies a StackPanel
        /// with that name; otherwise the existing field is kept.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            StackPanel PART_StoreSettingsPanel_Temp = this.GetTemplateChild("PART_StoreSettingsPanel") as StackPanel;
            if (PART_StoreSettingsPanel_Temp != null)
            {
                this.PART_StoreSettingsPanel = PART_StoreSettingsPanel_Temp;
            }

            PART_StoreSettingsPanel_Temp = null;
        }
    }
}
