/*
 * Drives a Strix control box through its COM configuration object, kept in one static field shared
 * by the methods. InitializeStrixRaidMode creates it once and registers a notification client tied
 * to the main window; if COM creation fails the field stays null, and every other method except
 * CheckStrixBoxPowerStatus then does nothing or returns its defaults. A combo box is filled with
 * StrixRaidModeCustom items, one per box mode, preselected from the mode the box reports, and
 * choosing an item writes its mode back to the box.
 */
using System.Runtime.InteropServices;

using System.Windows.Controls;

using StrixBoxConfigCOMLib;

namespace UISonicStudioSC {

    class StrixRaidModeLib {
        private static StrixBoxConfigCOM strixBoxConfigCOM = null;
        private static StrixRaidModeNotification strixRaidModeNotification = null;
        private static StrixRaidModeCustom strixRaidModeSurround = null;

        /// <summary>
        /// Creates the COM objects only on the first successful call; later calls just report
        /// whether the object exists. A COMException during creation or registration resets the
        /// field to null, so a half-initialized object is not kept; other exception types
        /// propagate.
        /// </summary>
        public static bool InitializeStrixRaidMode(MainWindow mainWindow) {
            if (strixBoxConfigCOM == null) {
                try {
                    strixBoxConfigCOM = new StrixBoxConfigCOM();
                    strixRaidModeNotification = new StrixRaidModeNotification(mainWindow);
                    strixBoxConfigCOM.RegisterNotificationClient(strixRaidModeNotification);
                }
                catch (COMException) {
                    strixBoxConfigCOM = null;
                }
            }
            return (strixBoxConfigCOM != null);
        }

        public static void UninitializeStrixRaidMode() {
            if (strixBoxConfigCOM != null) {
                strixBoxConfigCOM.UnregisterNotificationClient(strixRaidModeNotification);
            }
        }

        /// <summary>
        /// Adds four items whose content comes from resource keys; the surround item's key depends
        /// on isVSurroundSupported, and the item is kept so its title can change later. Does
        /// nothing without the COM object.
        /// </summary>
        public static void InitializeStrixRaidModeComboBox(ComboBox cmbStrixRaidMode, bool isVSurroundSupported) {
            if (strixBoxConfigCOM != null) {
                cmbStrixRaidMode.Items.Add(new StrixRaidModeCustom("Title_Record_Volume", EBoxMode.kRecordVolume));
                cmbStrixRaidMode.Items.Add(new StrixRaidModeCustom("Title_EQ", EBoxMode.kEQ));
                cmbStrixRaidMode.Items.Add(new StrixRaidModeCustom("Title_BassBoost", EBoxMode.kBassBoost));
                cmbStrixRaidMode.Items.Add(strixRaidModeSurround = new StrixRaidModeCustom(isVSurroundSupported ? "Title_Surround" : "Title_Upmix", EBoxMode.kSurround));

                bool boolNoneOfRaidMode = true;
                // Each item asks the box for its current mode, so this makes one GetCustomMode
                // call per item; if the box reports none of these modes, no item is selected.
                foreach (StrixRaidModeCustom item in cmbStrixRaidMode.Items) {
                    if (item.IsModeSelected(strixBoxConfigCOM)) {
                        cmbStrixRaidMode.SelectedItem = item;
                        boolNoneOfRaidMode = false;
                    }
                }
                if (boolNoneOfRaidMode) {
                    cmbStrixRaidMode.SelectedItem = null;
                }
            }
        }

        public static void UpdateRaidModeSurroundTitle(bool isVSurroundSupported) {
            if (strixRaidModeSurround != null) {
                strixRaidModeSurround.UpdateTitle(isVSurroundSupported ? "Title_Surround" : "Title_Upmix");
            }
        }

        /// <summary>
        /// Ignores null and any object that isn't a StrixRaidModeCustom.
        /// </summary>
        public static void SelectStrixRaidModeComboBoxItem(object comboboxItem) {
            if (comboboxItem != null && comboboxItem is StrixRaidModeCustom && strixBoxConfigCOM != null) {
                StrixRaidModeCustom item = (StrixRaidModeCustom)comboboxItem;
                item.SetMode(strixBoxConfigCOM);
            }
        }

        public static void GetStrixRaidModeStatus(out bool isStatePlugged, out bool isCustomModeEnabled) {
            isStatePlugged = false;
            isCustomModeEnabled = false;
            if (strixBoxConfigCOM != null) {
                EBoxState eState = EBoxState.kUnknown;
                strixBoxConfigCOM.GetBoxState(out eState);
                isStatePlugged = eState == EBoxState.kPlugged;
                byte bCustomMode = 0;
                strixBoxConfigCOM.GetCustomModeEnabled(out bCustomMode);
                // Only the exact value 1 counts as enabled.
                isCustomModeEnabled = bCustomMode == 1;
            }
        }

        public static void SetStrixRaidModeCustomMode(bool CustomModeEnabled) {
            if (strixBoxConfigCOM != null) {
                strixBoxConfigCOM.SetCustomModeEnabled(CustomModeEnabled ? (byte)1 : (byte)0);
            }
        }

        /// <summary>
        /// Uses a separate StrixControlCOM created on every call and does not depend on
        /// initialization; any non-zero result means powered.
        /// </summary>
        public static bool CheckStrixBoxPowerStatus() {
            int boolIsPowered = 1;
            StrixControlCOM strixControlCOM = new StrixControlCOM();
            strixControlCOM.IsPowered(out boolIsPowered);
            return boolIsPowered != 0;
        }

        public static string GetStrixBoxVersion() {
            string boxVersion = "";
            if (strixBoxConfigCOM != null) {
                uint dwVersion = 0;
                EBoxState eState = EBoxState.kUnknown;
                strixBoxConfigCOM.GetBoxState(out eState);
                strixBoxConfigCOM.GetBoxVersion(out dwVersion);
                // The top byte is the major and the next byte the minor version, e.g. 0x01020000
                // gives "Control Box FW v1.2"; an unplugged box or a zero version gives the NA
                // text, and a missing COM object gives an empty string.
                if (eState == EBoxState.kPlugged && dwVersion > 0) {
                    byte byte1 = 0;
                    byte byte2 = 0;
                    byte1 = (byte)(dwVersion >> 24);
                    byte2 = (byte)(dwVersion >> 16);
                    boxVersion = "Control Box FW v" + byte1 + "." + byte2;
                }
                else {
                    boxVersion = "Control Box FW - NA - ";
                }
            }
            return boxVersion;
        }
    }

    /// <summary>
    /// Combo box entry carrying one box mode; its displayed text is a dynamic resource reference,
    /// so it follows changes to that resource.
    /// </summary>
    public class StrixRaidModeCustom : ComboBoxItem {
        StrixBoxConfigCOMLib.EBoxMode eboxMode;
        public StrixBoxConfigCOMLib.EBoxMode eBoxMode {
            get { return eboxMode; }
        }

        public StrixRaidModeCustom(string resname, StrixBoxConfigCOMLib.EBoxMode eboxMode) {
            this.eboxMode = eboxMode;
            SetResourceReference(ContentProperty, resname);
        }

        public void UpdateTitle(string resname) {
            SetResourceReference(ContentProperty, resname);
        }

        public void SetMode(StrixBoxConfigCOMLib.StrixBoxConfigCOM strixBoxConfigCOM) {
            if (strixBoxConfigCOM != null) {
                strixBoxConfigCOM.SetCustomMode(eBoxMode);
            }
        }

        public bool IsModeSelected(StrixBoxConfigCOMLib.StrixBoxConfigCOM strixBoxConfigCOM) {
            bool boolIsSelected = false;
            if (strixBoxConfigCOM != null) {
                StrixBoxConfigCOMLib.EBoxMode currentMode = StrixBoxConfigCOMLib.EBoxMode.kNone;
                strixBoxConfigCOM.GetCustomMode(out currentMode);
                if (eBoxMode == currentMode) {
                    boolIsSelected = true;
                }
            }
            return boolIsSelected;
        }
    }
}
