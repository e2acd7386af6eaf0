/*
 * Lists the audio devices reported by the expert settings service in a combo box, optionally
 * filtered to those whose form factor matches FormFactor, and tracks the chosen one.
 * UpdateDeviceList rebuilds the list on load and on every FormFactor change, reselecting the
 * stored device by ID or falling back to the first entry. The combo box's selection handler stores
 * the chosen NSDevice in _currentNSDevice, mirrors its ID into NSDeviceId and re-raises
 * SelectionChanged. That handler is attached in the Loaded handler only after the first list
 * build, and detached on unload.
 */
using NahimicSettingsControlExpertLib;
using NahimicSettingsControlLib;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Documents;

namespace ZaldeNix
{
    /// <summary>
    /// Wraps an INSDevice and queries the device again for HWID, form factor and ID on every
    /// property access rather than caching them.
    /// </summary>
    public class NSDevice
    {
        public NSDevice(INSDevice insDevice)
        {
            INSDevice = insDevice;
        }

        public INSDevice INSDevice { get; private set; }

        public string HWID { get { string szHWID; INSDevice.GetHWID(out szHWID); return szHWID; } }
        public ENahimicFormFactorOverride ENSFormFactor { get { ENahimicFormFactorOverride ESetting = ENahimicFormFactorOverride.eNFFManual; this.INSDevice.GetFormFactor(ref ESetting); return ESetting; } }
        public Guid ID { get { Guid DeviceId = new Guid(); this.INSDevice.GetId(ref DeviceId); return DeviceId; } }

        public override string ToString() { return ID.ToString(); }

        /// <summary>
        /// Identity is by device ID, so two wrappers around separate INSDevice objects for the same
        /// device compare equal; UpdateDeviceList relies on this to reselect the current device in
        /// a freshly built list. This overload takes NSDevice and does not override object.Equals.
        /// </summary>
        public bool Equals(NSDevice device)
        {
            if (device == null) return false;
            return ID == device.ID;
        }
    }

    [TemplatePart(Name = "PART_NSDeviceComboBox", Type = typeof(ComboBox))]
    public partial class DeviceSelector : UserControl
    {
        #region "Private vars"
        /// <summary>
        /// _devices is replaced with a new list on each rebuild; _currentNSDevice stays null until
        /// the combo box selection handler first runs.
        /// </summary>
        private List<NSDevice> _devices;
        private NSDevice _currentNSDevice;
        
        //Dependency Properties
        public static readonly DependencyProperty FormfactorProperty = DependencyProperty.Register("FormFactor", typeof(ENahimicFormFactorOverride),
            typeof(DeviceSelector), new PropertyMetadata(ENahimicFormFactorOverride.eNFFManual, OnFormFactorChanged));
        /// <summary>
        /// NSDeviceId has a protected setter, so outside code can only read it while the control
        /// writes it from the current device.
        /// </summary>
        public static readonly DependencyProperty NSDeviceIdProperty = DependencyProperty.Register("NSDeviceId", typeof(Guid),
            typeof(DeviceSelector), new PropertyMetadata(Guid.Empty));
        #endregion

        #region "Dependency Properties"
        /// <summary>
        /// Any FormFactor change, including one set through a binding, rebuilds the device list so
        /// the new filter takes effect at once.
        /// </summary>
        static void OnFormFactorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DeviceSelector deviceSelector = (DeviceSelector)d;
            deviceSelector.UpdateDeviceList();
        }
        #endregion

        #region "Public properties"
        public ENahimicFormFactorOverride FormFactor
        {
            get { return (ENahimicFormFactorOverride)GetValue(FormfactorProperty); }
            set { SetValue(FormfactorProperty, value); }
        }

        public Guid NSDeviceId
        {
            get { return (Guid)GetValue(NSDeviceIdProperty); }
            protected set { SetValue(NSDeviceIdProperty, value); }
        }

        public event SelectionChangedEventHandler SelectionChanged;
        #endregion

        #region "public methods"
        public DeviceSelector()
        {
            InitializeComponent();
        }

        public Guid DeviceId
        {
            get { return _currentNSDevice.ID; }
        }
        #endregion

    #region "Private methods"
    private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateDeviceList();

            PART_NSDeviceComboBox.SelectionChanged += new SelectionChangedEventHandler(PART_NSDeviceComboBox_SelectionChanged);
        }
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            PART_NSDeviceComboBox.SelectionChanged -= new SelectionChangedEventHandler(PART_NSDeviceComboBox_SelectionChanged);
        }

        /// <summary>
        /// Selections that leave the combo box empty are ignored. Otherwise the selected wrapper
        /// becomes current, NSDeviceId follows its ID, and the event is forwarded with the combo
        /// box as sender and the original arguments.
        /// </summary>
        private void PART_NSDeviceComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            NSDevice ns = (NSDevice)PART_NSDeviceComboBox.SelectedItem;
            if (ns == null) return;
            if (!ns.Equals(_currentNSDevice)) _currentNSDevice = ns;
            NSDeviceId = _currentNSDevice.ID;

            if (SelectionChanged != null)
            {
                SelectionChanged(sender, e);
            }
        }
        #endregion

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ComboBox comboBox = this.GetTemplateChild("PART_NSDeviceComboBox") as ComboBox;
            if (comboBox != null)
            {
                PART_NSDeviceComboBox = comboBox;
            }
        }


        /// <summary>
        /// Device indexes run from 0 to count minus 1 as reported by GetDeviceCount; with a count
        /// of 0 no device is added and the list is empty.
        /// </summary>
        private void UpdateDeviceList()
        {
            if (_devices != null) _devices.Clear();
            _devices = new List<NSDevice>();

            int iDeviceCount = 0;
            NahimicSettingsControlExpert.s_NahimicSettings.GetDeviceCount(out iDeviceCount);

            for (int i = 0; i < iDeviceCount; i++)
            {
                INSDevice insDevice = null;
                NahimicSettingsControlExpert.s_NahimicSettings.GetDevice(i, ref insDevice);

                // eNFFManual means no filter, so every device is listed. Any other value keeps
                // only devices whose own form factor equals it; for example, with two devices
                // reporting different form factors, only the one matching FormFactor is added.
                if (FormFactor == ENahimicFormFactorOverride.eNFFManual)
                {
                    _devices.Add(new NSDevice(insDevice));
                }
                else
                {
                    ENahimicFormFactorOverride eSetting = ENahimicFormFactorOverride.eNFFManual;
                    insDevice.GetFormFactor(ref eSetting);

                    if (eSetting == FormFactor)
                    {
                        _devices.Add(new NSDevice(insDevice));
                    }
                }
            }

            PART_NSDeviceComboBox.ItemsSource = _devices;

            // Reselects the previously current device by ID; if none in the new list matches, the
            // first entry is selected below.
            foreach (NSDevice ns in _devices)
            {
                if (ns.Equals(_currentNSDevice))
                    PART_NSDeviceComboBox.SelectedItem = ns;
            }

            if (PART_NSDeviceComboBox.SelectedItem == null) PART_NSDeviceComboBox.SelectedIndex = 0;

            // NSDeviceId is refreshed from the stored device even when that device was filtered
            // out of the new list, because _currentNSDevice is not changed here.
            if (_currentNSDevice != null) NSDeviceId = _currentNSDevice.ID;
        }
    }
}
