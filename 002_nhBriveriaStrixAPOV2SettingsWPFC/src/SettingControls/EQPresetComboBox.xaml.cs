/*
 * Combo box listing the equaliser presets of the current profile, with an extra "Custom" entry
 * while the active EQ matches no preset. On load, Init fills the list from the profile once and
 * records eqCustomIndex, the slot just past the last preset, where "Custom" is appended or
 * removed. User selections are debounced on a 200 ms timer, then applied on the dispatcher thread
 * through SetCurrentEqPreset while the handler is marked blind. Setting notifications are
 * debounced the same way and reload the selection from the profile while the handler is muted, so
 * that reload is not written back. CurrentEQProfile exposes the name being shown.
 */
using System;
using System.CodeDom.Compiler;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ZaldeNix
{
    /// <summary>
    /// Observable, so the combo box bound to it in Init updates as presets and the "Custom" entry
    /// are added or removed.
    /// </summary>
    public class EQPresetList : System.Collections.ObjectModel.ObservableCollection<string>
    {
        public EQPresetList()
        {

        }
    }

    [TemplatePart(Name = "PART_EQPresetComboBox", Type = typeof(ComboBox))]
    public partial class EQPresetComboBox : SettingsUserControl
    {
        EQPresetList eqPresetList;
        /// <summary>
        /// Slot of the "Custom" entry, equal to the number of presets read in Init; Count greater
        /// than this means "Custom" is present. Example: 5 presets give eqCustomIndex 5, and
        /// "Custom" at index 5 makes Count 6.
        /// </summary>
        int eqCustomIndex;

        /// <summary>
        /// Debounces Notify calls into one UpdateComboBox; guarded by lock(this).
        /// </summary>
        System.Threading.Timer _delayedNotifyTimer;
        /// <summary>
        /// Set only after Init finishes without a COMException; Unloaded clears it so the next load
        /// runs Init again.
        /// </summary>
        bool _isInitialized;
        /// <summary>
        /// Debounces user selections into one UpdateEqSettings call.
        /// </summary>
        System.Threading.Timer _UpdateEqSettingsNotifyTimer;

        public static readonly DependencyProperty CurrentEQProfileProperty =
           DependencyProperty.Register("CurrentEQProfile", typeof(string), typeof(EQPresetComboBox));

        public string CurrentEQProfile
        {
            get { return (string)GetValue(CurrentEQProfileProperty); }
            set { SetValue(CurrentEQProfileProperty, value); }
        }

        public EQPresetComboBox()
            : base()
        {
            InitializeComponent();

            eqPresetList = new EQPresetList();

            // The settings this control is bound to: band count, ceiling and ten frequency bands.
            NSettingList = new NahimicSettingEntryList
            {
                new NahimicSettingEntry((NahimicSettingsControlLib.ENahimicSetting)NahimicSettingsControlLib.Enum.ENahimicSetting.KS_EQ_TYPE_NUMBERBANDS),
                new NahimicSettingEntry((NahimicSettingsControlLib.ENahimicSetting)NahimicSettingsControlLib.Enum.ENahimicSetting.KS_EQ_TYPE_CEILING),
                new NahimicSettingEntry((NahimicSettingsControlLib.ENahimicSetting)NahimicSettingsControlLib.Enum.ENahimicSetting.KS_EQ_TYPE_FREQUENCYBAND1),
                new NahimicSettingEntry((NahimicSettingsControlLib.ENahimicSetting)NahimicSettingsControlLib.Enum.ENahimicSetting.KS_EQ_TYPE_FREQUENCYBAND2),
                new NahimicSettingEntry((NahimicSettingsControlLib.ENahimicSetting)NahimicSettingsControlLib.Enum.ENahimicSetting.KS_EQ_TYPE_FREQUENCYBAND3),
                new NahimicSettingEntry((NahimicSettingsControlLib.ENahimicSetting)NahimicSettingsControlLib.Enum.ENahimicSetting.KS_EQ_TYPE_FREQUENCYBAND4),
                new NahimicSettingEntry((NahimicSettingsControlLib.ENahimicSetting)NahimicSettingsControlLib.Enum.ENahimicSetting.KS_EQ_TYPE_FREQUENCYBAND5),
                new NahimicSettingEntry((NahimicSettingsControlLib.ENahimicSetting)NahimicSettingsControlLib.Enum.ENahimicSetting.KS_EQ_TYPE_FREQUENCYBAND6),
                new NahimicSettingEntry((NahimicSettingsControlLib.ENahimicSetting)NahimicSettingsControlLib.Enum.ENahimicSetting.KS_EQ_TYPE_FREQUENCYBAND7),
                new NahimicSettingEntry((NahimicSettingsControlLib.ENahimicSetting)NahimicSettingsControlLib.Enum.ENahimicSetting.KS_EQ_TYPE_FREQUENCYBAND8),
                new NahimicSettingEntry((NahimicSettingsControlLib.ENahimicSetting)NahimicSettingsControlLib.Enum.ENahimicSetting.KS_EQ_TYPE_FREQUENCYBAND9),
                new NahimicSettingEntry((NahimicSettingsControlLib.ENahimicSetting)NahimicSettingsControlLib.Enum.ENahimicSetting.KS_EQ_TYPE_FREQUENCYBAND10),
            };
        }

        // Handler
        private void NahimicSettingsBaseControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_isInitialized)
            {
                Init();
            }

            // The selection is refreshed on every load, not just the first.
            UpdateComboBox();
        }

        private void NahimicSettingsBaseControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_isInitialized)
            {
                Uninit();
            }
        }

        private void Init()
        {
            try
            {
                // The binding and the handler are set up before the presets are read, so the list
                // fills the combo box as names are added.
                PART_EQPresetComboBox.ItemsSource = eqPresetList;
                PART_EQPresetComboBox.SelectionChanged += new SelectionChangedEventHandler(this.PART_EQPresetComboBox_SelectionChanged);

                int presCount = 0;
                // Reads the preset count, then each name by index from 0 to count minus one,
                // keeping the profile's order.
                SettingsHandler.NSProfile.GetEqPresetCount(ref presCount);
                for (int i = 0; i < presCount; ++i)
                {
                    string presetName = null;
                    SettingsHandler.NSProfile.GetEqPresetName(i, ref presetName);
                    eqPresetList.Add(presetName);
                }

                // Count() here is the LINQ extension and returns the same number as Count.
                eqCustomIndex = eqPresetList.Count();

                _isInitialized = true;
            }
            catch (COMException comex)
            {
                // On a COMException the error is written to the console and _isInitialized stays
                // false, so the next Loaded tries Init again.
                Console.Out.WriteLine("Error ! Not supported settings: " + comex.Message);
                return;
            }


        }

        private void Uninit()
        {
            // Same lock as Notify, so the timer is not restarted while it is being torn down.
            lock (this)
            {
                if (_delayedNotifyTimer != null)
                {
                    // Cancels any pending due time before disposal.
                    _delayedNotifyTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                    _delayedNotifyTimer.Dispose();
                    _delayedNotifyTimer = null;
                }
            }

            PART_EQPresetComboBox.SelectionChanged -= new SelectionChangedEventHandler(this.PART_EQPresetComboBox_SelectionChanged);
            // Clearing lets the next Init refill the list without duplicate names.
            eqPresetList.Clear();

            _isInitialized = false;
        }

        private void PART_EQPresetComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // IsMuted is raised while UpdateComboBox sets the selection in code, so those changes
            // are not sent back to the profile.
            if (SettingsHandler.IsMuted)
            {
                return;
            }

            // IsBlind stays set until the delayed callback has applied the preset.
            SettingsHandler.IsBlind = true;
            if (_UpdateEqSettingsNotifyTimer == null)
            {
                // One-shot timer with a 200 ms due time and no period; each later selection
                // restarts the countdown, so picking three presets within 200 ms applies only the
                // last.
                _UpdateEqSettingsNotifyTimer = new System.Threading.Timer(this.UpdateEqSettingsCallback, null, 200, System.Threading.Timeout.Infinite);
            }
            else
            {
                _UpdateEqSettingsNotifyTimer.Change(200, System.Threading.Timeout.Infinite);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, so the work is marshalled to the dispatcher before the
        /// combo box is read.
        /// </summary>
        private void UpdateEqSettingsCallback(Object obj)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, (Action)(() =>
            {
                this.UpdateEqSettings();
                this.SettingsHandler.IsBlind = false;
            }));
        }

        private void UpdateEqSettings()
        {
            string item = (string)PART_EQPresetComboBox.SelectedItem;

            // We don't have a value yet
            if (item == null)
            {
                return;
            }

            // Choosing "Custom" writes nothing. A named preset first removes the "Custom" entry if
            // present, then becomes the profile's current preset.
            if (item != "Custom")
            {
                if (eqPresetList.Count > eqCustomIndex)
                {
                    eqPresetList.RemoveAt(eqCustomIndex);
                }

                SettingsHandler.NSProfile.SetCurrentEqPreset(item);
            }
        }

        /// <summary>
        /// Reloads the shown preset from the profile; the work is queued on the dispatcher, so this
        /// method returns before it runs.
        /// </summary>
        private void UpdateComboBox()
        {
            if (eqPresetList == null)
            {
                return;
            }

            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
            {
                SettingsHandler.IsMuted = true;

                string eqPresetName = null;
                SettingsHandler.NSProfile.GetCurrentEqPreset(out eqPresetName);
                // A null current preset means the EQ matches no named preset. "Custom" is appended
                // and selected only if it is not already in the list.
                if (eqPresetName == null)
                {
                    if (eqPresetList.Count <= eqCustomIndex)
                    {
                        eqPresetList.Add("Custom");
                        PART_EQPresetComboBox.SelectedIndex = eqCustomIndex;
                    }

                    CurrentEQProfile = "Custom";
                }
                else
                {
                    // Selects the matching name, then drops "Custom" unless it is the selected
                    // entry. Example: with eqCustomIndex 5 and Count 6, a name at index 2 gives
                    // SelectedIndex 2, which is not 5, so index 5 is removed.
                    this.PART_EQPresetComboBox.SelectedItem = eqPresetName;
                    if ((eqPresetList.Count > eqCustomIndex) && (this.PART_EQPresetComboBox.SelectedIndex != eqCustomIndex))
                    {
                        eqPresetList.RemoveAt(eqCustomIndex);
                    }

                    CurrentEQProfile = eqPresetName;
                }

                SettingsHandler.IsMuted = false;
            }));
        }

        /// <summary>
        /// Timer callback on a thread-pool thread; UpdateComboBox does its own dispatcher
        /// marshalling.
        /// </summary>
        public void DelayedNotify(Object nullObject)
        {
            UpdateComboBox();
        }

        /// <summary>
        /// The changed setting is ignored: any change restarts a 200 ms one-shot timer, so a burst
        /// of band changes leads to a single refresh.
        /// </summary>
        public override void Notify(NahimicSettingsControlLib.ENahimicSetting eSetting)
        {
            lock (this)
            {
                if (_delayedNotifyTimer == null)
                {
                    _delayedNotifyTimer = new System.Threading.Timer(this.DelayedNotify, null, 200, System.Threading.Timeout.Infinite);
                }
                else
                {
                    _delayedNotifyTimer.Change(200, System.Threading.Timeout.Infinite);
                }
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            ComboBox tmpControl;

            // The template part replaces the generated field only when the template provides it.
            tmpControl = this.GetTemplateChild("PART_EQPresetComboBox") as ComboBox;
            if (tmpControl != null)
            {
                this.PART_EQPresetComboBox = tmpControl;
            }

            tmpControl = null;

        }
    }
}
