/*
 * Shows a live level meter in a ProgressBar by polling the energy of one setting and device every
 * 50 ms through a DispatcherTimer shared by all instances. Each loaded instance adds its own
 * UpdateVumeter handler to that timer. A static count of loaded instances decides when the timer
 * starts and stops and when the speaker vumeter setting is switched on or off. The bar's range
 * comes from the setting's float traits, read on load.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

// to use the NS interface
using NahimicSettingsControlLib;

namespace ZaldeNix
{
    /// \class NahimicSettingsVUMeter
    /// <summary>
    /// Interaction logic for NahimicSettingsVUMeter.xaml
    /// </summary>
    /// 
    [TemplatePart(Name = "PART_NSVumeter", Type = typeof(ProgressBar))]
    public partial class NahimicSettingsVUMeter : SettingsUserControl
    {
        #region Private members

        // Dispatch Clock used to update VU
        private static DispatcherTimer vumeterTimer = new DispatcherTimer();
        /// <summary>
        /// Number of loaded meters. Example: two meters load, going 0→1 (starts the timer and
        /// enables the speaker vumeter) and then 1→2 (only subscribes); unloading them goes 2→1 and
        /// then 1→0, which stops and disables both.
        /// </summary>
        private static int instanceCounter = 0;

        /// <summary>
        /// Last energy read and the traits cached on load; the bar itself is driven through
        /// PART_NSVumeter.Value.
        /// </summary>
        private double SettingsValue = 3.0;
        private double SettingsMinimum;
        private double SettingsMaximum;
        private double SettingsDefault;
        #endregion Private members

        #region Public properties
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
          "Orientation",
          typeof(Orientation),
          typeof(NahimicSettingsVUMeter));
        public Orientation Orientation
        {
            get
            {
                return (Orientation)GetValue(OrientationProperty);
            }
            set
            {
                SetValue(OrientationProperty, value);
            }
        }

        public static readonly DependencyProperty NSTargetProperty = DependencyProperty.Register(
          "NSTarget",
          typeof(ENahimicSettingDevice),
          typeof(NahimicSettingsVUMeter));

        public ENahimicSettingDevice NSTarget
        {
            get
            {
                return (ENahimicSettingDevice)GetValue(NSTargetProperty);
            }
            set
            {
                SetValue(NSTargetProperty, value);
                // _NSTarget follows only assignments made through this CLR setter; WPF bindings
                // and direct SetValue calls change NSTarget without running it.
                _NSTarget = value;
            }
        }

        #endregion Public properties

        #region Constructor

        public NahimicSettingsVUMeter()
        {
            InitializeComponent();
        }

        #endregion

        #region private members
        private ENahimicSettingDevice _NSTarget;
        #endregion

        #region Public methods

        // Get VU energy from NS. Connect to the clock Tick.
        public void UpdateVumeter(object sender, EventArgs e)
        {
            // Runs on the dispatcher thread at each tick. GetVUMeterEnergy fills energy by ref for
            // NSetting and the NSTarget device, and the value goes straight to the bar, whose
            // Minimum and Maximum keep it within range.
            float energy = 0.0f;
            NahimicSettingsControlLib.INSControl v = NahimicSettingsControl.s_NahimicSettings;

            v.GetVUMeterEnergy(NSetting, NSTarget, ref energy);
            SettingsValue = energy;
            PART_NSVumeter.Value = energy;
        }
        #endregion

        #region UI events handlers
        private void NahimicSettingsBaseControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Set Minumum, Maximum and Default values
            float minV, maxV, defV;
            // The traits arrive as default, minimum, maximum; the minimum and maximum become the
            // bar's range.
            this.SettingsHandler.NSSetting.GetFloatTraits(out defV, out minV, out maxV);
            SettingsDefault = defV;
            SettingsMinimum = minV;
            SettingsMaximum = maxV;
            PART_NSVumeter.Minimum = minV;
            PART_NSVumeter.Maximum = maxV;

            PART_NSVumeter.Orientation = this.Orientation;

            // Configure the Dispatch clock
            vumeterTimer.Interval = new TimeSpan(0, 0, 0, 0, 50);

            // we are handling function that can be called from another thread, so use a lock here
            lock (vumeterTimer)
            {
                // The timer tick event of the clock will fire the UpdateVumeter() function.
                vumeterTimer.Tick += new EventHandler(UpdateVumeter);

                if (instanceCounter == 0)
                {
                    vumeterTimer.Start();

                    // Enable Vumeter native implementation
                    NahimicSettingsControlLib.INSControl v = NahimicSettingsControl.s_NahimicSettings;
                    INSStore store;
                    v.OpenStore(out store);

                    INSSetting refShvumeter = null;
                    store.OpenSetting(ENahimicSetting.NS_D_SPEAKER_VUMETER, out refShvumeter);
                    refShvumeter.SetBoolSetting(true);
                }
                instanceCounter++;
            }
        }

        private void NahimicSettingsBaseControl_Unloaded(object sender, RoutedEventArgs e)
        {
            INSStore store;
            INSSetting refShvumeter;

            // we are handling function that can be called from another thread, so use a lock here
            lock (vumeterTimer)
            {
                // A new EventHandler for the same instance and method equals the one added in
                // Loaded, so this removes exactly this meter's subscription.
                vumeterTimer.Tick -= new EventHandler(UpdateVumeter);
                instanceCounter--;

                if (instanceCounter == 0)
                {
                    vumeterTimer.Stop();

                    // Disable Vumeter native implementation
                    NahimicSettingsControlLib.INSControl v = NahimicSettingsControl.s_NahimicSettings;
                    v.OpenStore(out store);

                    refShvumeter = null;
                    store.OpenSetting(ENahimicSetting.NS_D_SPEAKER_VUMETER, out refShvumeter);
                    refShvumeter.SetBoolSetting(false);
                }
            }
        }

        /// <summary>
        /// Switches the speaker vumeter setting off directly, without checking or changing
        /// instanceCounter or stopping the timer.
        /// </summary>
        protected override void OnShutdown()
        {
            INSStore store;
            NahimicSettingsControlLib.INSControl v = NahimicSettingsControl.s_NahimicSettings;
            v.OpenStore( out store );

            INSSetting refShvumeter = null;
            store.OpenSetting( ENahimicSetting.NS_D_SPEAKER_VUMETER, out refShvumeter );
            refShvumeter.SetBoolSetting( false );
        }
        #endregion UI events Handler

        #region Template management
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The previous PART_NSVumeter is kept when the template has no ProgressBar by that
            // name.
            ProgressBar NSVumeter = GetTemplateChild("PART_NSVumeter") as ProgressBar;
            if (NSVumeter != null)
            {
                PART_NSVumeter = NSVumeter;
            }

            NSVumeter = null;
        }
        #endregion
    }
}
