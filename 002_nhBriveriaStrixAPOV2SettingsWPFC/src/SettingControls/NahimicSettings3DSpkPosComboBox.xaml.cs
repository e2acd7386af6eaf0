/*
 * Offers three named speaker-layout presets in a combo box. Picking one writes its angles through
 * SettingsHandler, and changes to the angle settings make the box reselect whichever preset
 * matches the current values, or none. Notify only restarts a 200 ms one-shot timer, so a burst of
 * changes leads to one refresh. The timer fires off the UI thread, so UpdateComboBox queues its
 * work on the Dispatcher and raises IsMuted while it sets SelectedItem.
 */
namespace ZaldeNix
{
    using System;
    using System.Runtime.InteropServices;
    using NahimicSettingsControlLib;
    using System.Windows;
    using System.Windows.Controls;
    using System.Collections.ObjectModel;
    using System.Threading;


    /// <summary>
    /// Logique d'interaction pour NahimicSettings3DSpkPosComboBox.xaml
    /// </summary>
    [TemplatePart(Name = "PART_NahimicSettings3DSpkPosComboBox", Type = typeof(ComboBox))]
    public partial class NahimicSettings3DSpkPosComboBox : SettingsUserControl
    {
        private NS3DSpkPosList ns3DSpkPosList;

        /// <summary>
        /// Created on the first Notify and reused after that. Notify and Unloaded both guard it
        /// with lock(this), and Unloaded stops and disposes it.
        /// </summary>
        private System.Threading.Timer _delayedNotifyTimer = null;

        #region Constructor
        public NahimicSettings3DSpkPosComboBox()
        {
            InitializeComponent();

            ns3DSpkPosList = new NS3DSpkPosList();
            // All three presets share their first four values and differ only in the last four.
            ns3DSpkPosList.Add(new NS3DSpkPos("Balanced", 30.0f, -30.0f, 0.0f, 0.0f, 150.0f, -150.0f, 90.0f, -90.0f));
            ns3DSpkPosList.Add(new NS3DSpkPos("Front-Panned", 30.0f, -30.0f, 0.0f, 0.0f, 110.0f, -110.0f, 60.0f, -60.0f));
            ns3DSpkPosList.Add(new NS3DSpkPos("Rear-Panned", 30.0f, -30.0f, 0.0f, 0.0f, 160.0f, -160.0f, 110.0f, -110.0f));

            // Insert code required on object creation below this point.
            this.NSettingList = new NahimicSettingEntryList()
			{
				new NahimicSettingEntry(ENahimicSetting.NS_PARAM_ID_SA_SPEAKER_ANGLE_FL),
				new NahimicSettingEntry(ENahimicSetting.NS_PARAM_ID_SA_SPEAKER_ANGLE_FR),
				new NahimicSettingEntry(ENahimicSetting.NS_PARAM_ID_SA_SPEAKER_ANGLE_FC),
				new NahimicSettingEntry(ENahimicSetting.NS_PARAM_ID_SA_SPEAKER_ANGLE_LFE),
				new NahimicSettingEntry(ENahimicSetting.NS_PARAM_ID_SA_SPEAKER_ANGLE_RL),
				new NahimicSettingEntry(ENahimicSetting.NS_PARAM_ID_SA_SPEAKER_ANGLE_RR),
				new NahimicSettingEntry(ENahimicSetting.NS_PARAM_ID_SA_SPEAKER_ANGLE_SL),
				new NahimicSettingEntry(ENahimicSetting.NS_PARAM_ID_SA_SPEAKER_ANGLE_SR),
			};
        }
        #endregion

        #region Control Lifecycle
        private void NahimicSettingsBaseControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                PART_NahimicSettings3DSpkPosComboBox.ItemsSource = ns3DSpkPosList;
                // Subscribed on every Loaded and removed on Unloaded, so one subscription is kept
                // per load.
                PART_NahimicSettings3DSpkPosComboBox.SelectionChanged += PART_NahimicSettings3DSpkPosComboBox_SelectionChanged;

                UpdateComboBox();
            }
            catch (System.Runtime.InteropServices.COMException coe)
            {
                Console.Out.WriteLine("Error ! Not supported settings: " + coe.Message);
            }
        }

        private void PART_NahimicSettings3DSpkPosComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {			
			UpdateNS3DSpkPos();
        }

        private void NahimicSettingsBaseControl_Unloaded(object sender, RoutedEventArgs e)
        {
            PART_NahimicSettings3DSpkPosComboBox.SelectionChanged -= PART_NahimicSettings3DSpkPosComboBox_SelectionChanged;
            lock (this)
            {
                if (_delayedNotifyTimer != null)
                {
                    // Stopped and disposed under the same lock Notify uses, so the two cannot
                    // interleave. A later Notify creates a new timer.
                    _delayedNotifyTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    _delayedNotifyTimer.Dispose();
                    _delayedNotifyTimer = null;
                }
            }
        }

		private void UpdateNS3DSpkPos()
		{
			// True while UpdateComboBox sets SelectedItem, so a selection made by code is not
			// written back.
			if (SettingsHandler.IsMuted == true)
			{
				return;
			}

			NS3DSpkPos ns3DSpkPos;
			ns3DSpkPos = (NS3DSpkPos)PART_NahimicSettings3DSpkPosComboBox.SelectedItem;
			// Null when the last refresh found no matching preset.
			if (ns3DSpkPos == null)
			{
				return;
			}
			else
			{
				ns3DSpkPos.SetSettings(SettingsHandler);
			}
		}

		private void UpdateComboBox()
		{
			if (ns3DSpkPosList == null)
			{
				return;
			}

            // Queued on the UI thread because this is also reached from the timer's thread-pool
            // callback.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(
                () => {


                SettingsHandler.IsMuted = true;

                bool notFound = true;
                // Checks every preset without stopping, so if several match, the last matching one
                // is selected.
                foreach (NS3DSpkPos o in ns3DSpkPosList)
                {
                    if (o.IsNS3DSpkPosSelected(SettingsHandler) == true)
                    {
                        PART_NahimicSettings3DSpkPosComboBox.SelectedItem = o;
                        notFound = false;

                    }
                }

                if (notFound == true)
                {
                    PART_NahimicSettings3DSpkPosComboBox.SelectedItem = null;
                }

                SettingsHandler.IsMuted = false;
                } ));
            

		}
        #endregion

        #region Notify
        /// <summary>
        /// Timer callback. Its state argument is always null and unused.
        /// </summary>
        public void DelayedNotify(Object nullObject)
        {
			UpdateComboBox();
		}

        public override void Notify(ENahimicSetting eSetting)
        {
            lock (this)
            {
                if (this._delayedNotifyTimer == null)
                {
                    // Due in 200 ms with no period. A further Notify pushes the due time back 200
                    // ms, so notifications at 0, 100 and 250 ms lead to one refresh at about 450
                    // ms.
                    this._delayedNotifyTimer = new System.Threading.Timer(DelayedNotify, null, 200, Timeout.Infinite);
                }
                else
                {
                    this._delayedNotifyTimer.Change(200, Timeout.Infinite);
                }
            }
        }
        #endregion

        #region Template
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            ComboBox comboBox;
            comboBox = this.GetTemplateChild("PART_NahimicSettings3DSpkPosComboBox") as ComboBox;
            if (comboBox != null)
            {
                PART_NahimicSettings3DSpkPosComboBox = comboBox;
            }
        }
        #endregion
    }

    #region Nahimic3DSpkPos management
    /// <summary>
    /// Observable collection of presets, used as the combo box's ItemsSource.
    /// </summary>
    public class NS3DSpkPosList : ObservableCollection<NS3DSpkPos>
    {
        public NS3DSpkPosList()
        {
            // Insert code required on object creation below this point.
        }
    }
    #endregion
}
