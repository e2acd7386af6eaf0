/*
 * Lets the user pick which of three fixed manual devices the
 * ENS_SWITCH_MANUAL_DEVICE_ID_ON_PROCESS_ID setting points to, stored as a Guid string. On Loaded,
 * a read-only boolean setting is read first. When it is true, the combo box is filled, the entry
 * matching the stored Guid is selected, and only then is the change handler attached; otherwise
 * the combo box is disabled. A selection change writes the chosen Guid back unless
 * SettingsHandler.IsMuted is set, and Notify reselects from the stored value. COM failures are
 * logged to the console.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace ZaldeNix
{
    /// <summary>
    /// Pairs a device Guid with the name the combo box shows; ToString returns that name because
    /// the combo box displays items through it.
    /// </summary>
    public class ManualDeviceId
    {
        public Guid          Id        { get; private set; }
        public string        Name      { get; private set; }

        public               ManualDeviceId(Guid id, string name)
        {
            Id = id;
            Name = name;
        }

        public               override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Fixed catalogue of selectable devices, in display order. Each Guid is the value written to
    /// and compared with the setting, so it must match what the settings API stores.
    /// </summary>
    public class              NahimicSettignsManualDeviceIdsList : List<ManualDeviceId>
    {
        public                NahimicSettignsManualDeviceIdsList()
        {
            // edit only settings API on this way. 
            Guid              defaultGenericHeadphone = new Guid("{00000000-0000-0000-0000-000000000000}");
            ManualDeviceId    headPhone = new ManualDeviceId(defaultGenericHeadphone, "HeadPhones");
            Add(headPhone);

            Guid              defaultGenericSpeaker = new Guid("{00000000-0000-0000-0000-000000000001}");
            ManualDeviceId    genericSpeaker = new ManualDeviceId(defaultGenericSpeaker, "Generic Speakers");
            Add(genericSpeaker);

            Guid              defaultInternalSpeaker = new Guid("{00000000-0000-0000-0000-000000000002}");
            ManualDeviceId    internalSpeaker = new ManualDeviceId(defaultInternalSpeaker, "Internal Speakers");
            Add(internalSpeaker);
        }
    }

    /// <summary>
    /// Interaction logic for NahimicSettingsManualDeviceIdSelector.xaml
    /// </summary>
    [TemplatePart(Name = "PART_NSManualDeviceIdSelector", Type = typeof(ComboBox))]
    public partial class      NahimicSettingsManualDeviceIdSelector : SettingsUserControl
    {
        /// <summary>
        /// One list per control instance, reused as ItemsSource by both Loaded and Notify.
        /// </summary>
        private               NahimicSettignsManualDeviceIdsList _ManualDeviceIdsList = new NahimicSettignsManualDeviceIdsList();
        /// <summary>
        /// NahimicSettingsManualDeviceIdSelector constructor
        /// </summary>
        public NahimicSettingsManualDeviceIdSelector() : base()
        {
            // Selects the setting this control reads and writes.
            NSetting = NahimicSettingsControlLib.ENahimicSetting.ENS_SWITCH_MANUAL_DEVICE_ID_ON_PROCESS_ID;
            InitializeComponent();
        }
        ~NahimicSettingsManualDeviceIdSelector()
        {

        }

        #region EventHandlers

        // Occurs when the selection in the ComboBox changes
        private void NSManualDeviceIdSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // IsMuted is raised while Loaded fills the combo box, so selections made in code there
            // are not written back.
            if (SettingsHandler.IsMuted == false)
            {
                try
                {

                    ManualDeviceId SelectedSetting = (ManualDeviceId)PART_NSComboBox.SelectedItem;
                    if (SelectedSetting != null)
                    {
                        // Written in the default Guid string form, which new Guid parses back in
                        // Loaded and Notify.
                        SettingsHandler.NSSetting.SetStringSetting(SelectedSetting.Id.ToString());
                    }
                }
                catch (System.Runtime.InteropServices.COMException ex)
                {
                    Console.Out.WriteLine("Error ! Not supported settings: " + ex.Message);
                }
            }
        }
        /// <summary>
        /// Populate NahimicSettingsManualDeviceIdSelector when loaded
        /// </summary>
        /// <param name="sender"> Object that own this event. In our case this control </param>
        /// <param name="e"> Event parameters </param> 
        private void NahimicSettingsManualDeviceIdSelector_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Retrieve the store
                NahimicSettingsControlLib.INSStore Store;
                NahimicSettingsControl.s_NahimicSettings.OpenStore(out Store);

                // Read "Switch Manual Device Id on DistributionProcessId". Setting is read-only to ask API about IsAdmin process.

                NahimicSettingsControlLib.INSSetting ManualDeviceId;
                // This read-only boolean, read into IsAdmin, alone decides whether the selector is
                // editable.
                Store.OpenSetting(NahimicSettingsControlLib.ENahimicSetting.ENS_GET_MANUAL_DEVICE_ID_ON_DISTRIBUTION_PROCESS_ID, out ManualDeviceId);
                bool IsAdmin;
                ManualDeviceId.GetBoolSetting(out IsAdmin);
                if (IsAdmin)
                {
                    // Muted while the list is populated, so selections made in code are not
                    // written back.
                    SettingsHandler.IsMuted = true;
                    string SelectedManualDeviceId;

                    // Read ENS_SWITCH_MANUAL_DEVICE_ID_ON_PROCESS_ID setting to know currently selected Device Id
                    SettingsHandler.NSSetting.GetStringSetting(out SelectedManualDeviceId);
                    // The stored string is compared as a Guid, so differences such as braces or
                    // letter case do not prevent a match.
                    Guid CurrentSelectedManualDeviceIdGuid = new Guid(SelectedManualDeviceId);

                    // Populate ComboBox with device names
                    PART_NSComboBox.ItemsSource = _ManualDeviceIdsList;

                    // Every entry is checked; with no match nothing is selected, and if two
                    // entries matched, the last would win.
                    foreach (var DeviceId in _ManualDeviceIdsList)
                    {
                        if (DeviceId.Id == CurrentSelectedManualDeviceIdGuid)
                            PART_NSComboBox.SelectedItem = DeviceId;
                    }

                    // Affectation of event handler occurs after combobox initialization
                    PART_NSComboBox.SelectionChanged += NSManualDeviceIdSelector_SelectionChanged;
                    // Cleared after the handler is attached, so from here on user selections are
                    // written to the setting.
                    SettingsHandler.IsMuted = false;
                }
                else
                {
                    // Without the flag, the combo box stays empty and disabled, and no change
                    // handler is attached.
                    PART_NSComboBox.IsEnabled = false;
                }
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                Console.Out.WriteLine("Error ! Not supported settings: " + ex.Message);
            }
        }

        private void NahimicSettingsManualDeviceIdSelector_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removing a handler that was never attached has no effect, so this also covers the
            // disabled case.
            PART_NSComboBox.SelectionChanged -= NSManualDeviceIdSelector_SelectionChanged;
        }
        #endregion

        /// <summary>
        /// OnApplyTemplate
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ComboBox pPartNSComboBox = this.GetTemplateChild("PART_NSComboBox") as ComboBox;
            if (pPartNSComboBox != null)
            {
                PART_NSComboBox = pPartNSComboBox;
            }
        }

        /// <summary>
        /// Rereads the stored value whichever setting changed. IsMuted is not set here, so while
        /// the handler is attached, a changed selection is written back through SelectionChanged.
        /// </summary>
        public override void Notify(NahimicSettingsControlLib.ENahimicSetting eSetting)
        {
            string SelectedManualDeviceId;

            // Read ENS_SWITCH_MANUAL_DEVICE_ID_ON_PROCESS_ID setting to know currently selected Device Id
            SettingsHandler.NSSetting.GetStringSetting(out SelectedManualDeviceId);
            Guid CurrentSelectedManualDeviceIdGuid = new Guid(SelectedManualDeviceId);
            PART_NSComboBox.ItemsSource = _ManualDeviceIdsList;
            // With no match, the previous selection stays in place.
            foreach (var DeviceId in _ManualDeviceIdsList)
            {
                if (DeviceId.Id == CurrentSelectedManualDeviceIdGuid)
                    PART_NSComboBox.SelectedItem = DeviceId;
            }
        }
    }
}
