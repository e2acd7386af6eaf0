/*
 * Shows the loudest current peak of a list of Core Audio meters in a ProgressBar scaled 0 to 1. A
 * single static DispatcherTimer ticks every 50 ms for all instances. Each loaded control adds its
 * UpdateVumeter handler; the first load starts the timer and the last unload stops it. With
 * Channel unset the bar shows the highest channel or master peak across all meters; with Channel
 * set it shows that channel, remapped for four-channel meters. IsLimited turns true when the shown
 * peak is exactly 1.0.
 */
namespace ZaldeNix
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Threading;
    using NAudio.CoreAudioApi;

    /// <summary>
    /// Interaction logic for AudioSessionVuMeter.xaml
    /// </summary>
    [TemplatePart(Name = "PART_Vumeter", Type = typeof(ProgressBar))]
    public partial class AudioSessionVuMeter : UserControl
    {
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register("Orientation", typeof(Orientation), typeof(AudioSessionVuMeter));

        public static readonly DependencyProperty AudioMeterInformationsProperty =
            DependencyProperty.Register("AudioMeterInformations", typeof(List<AudioMeterInformation>), typeof(AudioSessionVuMeter));

        public static readonly DependencyProperty ChannelProperty =
            DependencyProperty.Register("Channel", typeof(int?), typeof(AudioSessionVuMeter));

        /// <summary>
        /// The key stays private so only this control can set IsLimited; other code reads it
        /// through IsLimitedPropProperty.
        /// </summary>
        private static readonly DependencyPropertyKey IsLimitedPropertyKey =
            DependencyProperty.RegisterReadOnly("IsLimited", typeof(bool), typeof(AudioSessionVuMeter), new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty IsLimitedPropProperty = IsLimitedPropertyKey.DependencyProperty;

        public bool IsLimited
        {
            get { return (bool)GetValue(IsLimitedPropProperty); }
            protected set { SetValue(IsLimitedPropertyKey, value); }
        }

        /// <summary>
        /// Shared by every instance. A DispatcherTimer binds to the dispatcher of the thread that
        /// creates it, here the thread that first initializes this type.
        /// </summary>
        private static DispatcherTimer vumeterTimer = new DispatcherTimer();
        /// <summary>
        /// Number of currently loaded instances; the timer runs while it is above zero.
        /// </summary>
        private static int instanceCounter = 0;

        public AudioSessionVuMeter()
        {
            InitializeComponent();
        }

        public int? Channel
        {
            get { return (int?)GetValue(ChannelProperty); }
            set { SetValue(ChannelProperty, value); }
        }

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public List<AudioMeterInformation> AudioMeterInformations
        {
            get { return (List<AudioMeterInformation>)GetValue(AudioMeterInformationsProperty); }
            set { SetValue(AudioMeterInformationsProperty, value); }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Orientation is copied only here, so a later change takes effect on the next load.
            PART_Vumeter.Orientation = Orientation;
            PART_Vumeter.Minimum = 0;
            PART_Vumeter.Maximum = 1;

            // Setting the interval always feels weird. AFAIK this is the best method to do it.
            vumeterTimer.Interval = new TimeSpan(0, 0, 0, 0, 50); // 50 ms
            lock (vumeterTimer)
            {
                // Each instance adds its own handler, so one tick updates every loaded meter; only
                // the step from 0 to 1 instance starts the timer.
                vumeterTimer.Tick += new EventHandler(UpdateVumeter);
                if (instanceCounter == 0)
                {
                    vumeterTimer.Start();
                }
                instanceCounter++;
            }

        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            lock (vumeterTimer)
            {
                // A new delegate for the same method and instance compares equal, so this removes
                // the handler added on load.
                vumeterTimer.Tick -= new EventHandler(UpdateVumeter);
                instanceCounter--;
                if (instanceCounter == 0)
                {
                    vumeterTimer.Stop();
                }
            }
        }

        /// <summary>  
        /// Called with all peak values from multiple audio sessions on channel
        /// </summary>
        public void UpdateVumeter(object sender, EventArgs e)
        {
            // Without meters the bar drops to 0 while IsLimited keeps its last value.
            if ((AudioMeterInformations != null))
            {
                float outputPeakValue = 0f;

                // Every channel peak and the master peak of every meter feed one maximum; a meter
                // whose reads throw contributes nothing.
                if (Channel == null)
                {
                    foreach (AudioMeterInformation meter in AudioMeterInformations)
                    {
                        try
                        {
                            // Let's check all channels, taking the highest value!
                            AudioMeterInformationChannels ChannelsPeakValues = meter.PeakValues;
                            for (int Channel = 0; Channel < ChannelsPeakValues.Count; Channel++)
                            {
                                try
                                {
                                    outputPeakValue = Math.Max(outputPeakValue, ChannelsPeakValues[Channel]);
                                }
                                catch (IndexOutOfRangeException)
                                {

                                }
                            }
                            outputPeakValue = Math.Max(outputPeakValue, meter.MasterPeakValue);
                        }
                        catch
                        {

                        }
                    }
                }
                else
                {
                    foreach (AudioMeterInformation meter in AudioMeterInformations)
                    { 
                        try {
                            AudioMeterInformationChannels ChannelsPeakValues = meter.PeakValues;
                            // Four-channel meters map Channel 0 and 1 directly, 4 to index 2 and 5
                            // to index 3, so Channel 4 reads PeakValues[2]; Channel 2 or 3 on such
                            // a meter adds nothing.
                            if (ChannelsPeakValues.Count == 4)
                            {
                                if ((Channel == 0) || (Channel == 1))
                                {
                                    outputPeakValue = Math.Max(outputPeakValue, ChannelsPeakValues[(int)Channel]);

                                } else if (Channel == 4)
                                {
                                    outputPeakValue = Math.Max(outputPeakValue, ChannelsPeakValues[2]);
                                }
                                else if (Channel == 5)
                                {
                                    outputPeakValue = Math.Max(outputPeakValue, ChannelsPeakValues[3]);
                                }
                            }
                            else if (ChannelsPeakValues.Count > Channel)
                            {
                                // Other layouts index by Channel directly when it is below Count;
                                // a failed read counts as 0.
                                float ChannelPeakValue = 0;
                                try
                                {
                                    ChannelPeakValue = ChannelsPeakValues[(int)Channel];
                                }
                                catch
                                {

                                }
                                outputPeakValue = Math.Max(outputPeakValue, ChannelPeakValue);
                            }
                        }
                        catch
                        {

                        }
                    }
                }
                // Peaks range from 0 to 1, so only a full-scale peak marks the meter as limited.
                IsLimited = (outputPeakValue == 1.0);
                PART_Vumeter.Value = outputPeakValue;
            }
            else
                PART_Vumeter.Value = 0;
            return;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // When a template supplies PART_Vumeter, it replaces the current element; otherwise
            // the existing one stays in use.
            ProgressBar part = GetTemplateChild("PART_Vumeter") as ProgressBar;
            if (part != null)
                this.PART_Vumeter = part;
        }


    }
}
