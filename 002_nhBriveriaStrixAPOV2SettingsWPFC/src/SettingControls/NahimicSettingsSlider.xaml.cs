/*
 * Links a FormatedSlider to a float setting, mapping between the slider's Minimum/Maximum range
 * and the setting's SettingMinimum/SettingMaximum range through NahimicSettingsUtils.Scale. The
 * Value property drives PART_Slider via OnValueChanged. User moves flow through
 * NSSlider_ValueChanged into UpdateNSSetting, and external changes arrive through Notify into
 * UpdateSlider, optionally animating Value. The _mute flag and SettingsHandler.IsMuted stop
 * programmatic slider moves from being written back to the setting.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using NahimicSettingsControlLib;

namespace ZaldeNix
{
    [TemplatePart(Name = "PART_Slider", Type = typeof(FormatedSlider))]
    public partial class NahimicSettingsSlider : SettingsUserControl
    {
        #region Dependency Properties

        /// <summary>
        /// Both default to 0; when both are still 0 at load, the slider takes the setting's range.
        /// </summary>
        public static readonly DependencyProperty MinProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(NahimicSettingsSlider), new UIPropertyMetadata(0.0));
        public static readonly DependencyProperty MaxProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(NahimicSettingsSlider), new UIPropertyMetadata(0.0));

        /// <summary>
        /// Every change, including each animation frame, is pushed into PART_Slider by
        /// OnValueChanged.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value",
            typeof(double), typeof(NahimicSettingsSlider), new UIPropertyMetadata(OnValueChanged));
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation",
            typeof(Orientation), typeof(NahimicSettingsSlider));
        public static readonly DependencyProperty ValueStepProperty = DependencyProperty.Register("ValueStep",
            typeof(double), typeof(NahimicSettingsSlider), new UIPropertyMetadata(0.0));
        /// <summary>
        /// A zero duration, the default, makes UpdateSlider jump straight to the new value.
        /// </summary>
        public static readonly DependencyProperty AnimationDurationProperty = DependencyProperty.Register("AnimationDuration",
            typeof(Duration), typeof(NahimicSettingsSlider), new UIPropertyMetadata(new Duration(new TimeSpan(0))));
        /// <summary>
        /// Left null, these are filled from the setting's float traits at load.
        /// </summary>
        public static readonly DependencyProperty SettingMinProperty = DependencyProperty.Register("SettingMinimum",
            typeof(double?), typeof(NahimicSettingsSlider), new UIPropertyMetadata(null));
        public static readonly DependencyProperty SettingMaxProperty = DependencyProperty.Register("SettingMaximum",
            typeof(double?), typeof(NahimicSettingsSlider), new UIPropertyMetadata(null));

        public double Minimum
        {
            get { return (double)GetValue(MinProperty); }
            set { SetValue(MinProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaxProperty); }
            set { SetValue(MaxProperty, value); }
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public Duration AnimationDuration
        {
            get { return (Duration)GetValue(AnimationDurationProperty); }
            set { SetValue(AnimationDurationProperty, value); }
        }

        public double? SettingMinimum
        {
            get { return (double?)GetValue(SettingMinProperty); }
            set { SetValue(SettingMinProperty, value); }
        }

        public double? SettingMaximum
        {
            get { return (double?)GetValue(SettingMaxProperty); }
            set { SetValue(SettingMaxProperty, value); }
        }

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public double ValueStep
        {
            get { return (double)GetValue(ValueStepProperty); }
            set { SetValue(ValueStepProperty, value); }
        }

        /// <summary>
        /// True only when a setting exists and reports NS_ST_FLOAT. Loaded, Notify and
        /// NSSlider_ValueChanged all bail out otherwise.
        /// </summary>
        private bool IsSettingValid
        {
            get {
                if (SettingsHandler.NSSetting == null)
                {
                    return false;
                }
                ENahimicSettingType setting_type = default(ENahimicSettingType);
                SettingsHandler.NSSetting.GetType(ref setting_type);
                if (setting_type != ENahimicSettingType.NS_ST_FLOAT)
                {
                    return false;
                }
                return true;
            }
        }

        #endregion Dependency Properties

        #region CLR properties

        /// <summary>
        /// True while the slider is moved from the setting, so NSSlider_ValueChanged and
        /// UpdateNSSetting ignore those moves.
        /// </summary>
        private bool _mute;

        /// <summary>
        /// Created in UserControl_Loaded; before that, UpdateSlider always sets the value directly.
        /// </summary>
        private DoubleAnimation _animation;

        #endregion CLR properties

        #region Events
        public event EventHandler ValueChanged;
        #endregion Events

        public NahimicSettingsSlider()
        {
            InitializeComponent();
            // Stays true until UserControl_Loaded finishes. If the setting isn't a valid float,
            // Loaded returns early and it is never cleared.
            SettingsHandler.IsBlind = true;
        }

        #region Event Handlers

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NahimicSettingsSlider settings_control = d as NahimicSettingsSlider;
            // SetCurrentValue changes the slider's value without replacing any binding on its
            // Value.
            settings_control.PART_Slider.SetCurrentValue(RangeBase.ValueProperty, e.NewValue);
        }

        /// <summary>
        /// Invoked when slider is loaded into memory
        /// </summary>
        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!IsSettingValid)
            {
                return;
            }

            // Adjust UI for setting
            if (ValueStep > 0)
			{
				// Snapping and SmallChange both use ValueStep, so a wheel notch moves by one step.
				PART_Slider.IsSnapToTickEnabled = true;
				PART_Slider.TickFrequency = ValueStep;
                PART_Slider.SmallChange = ValueStep;
			}
            float step;
            float min;
            float max;
            SettingsHandler.NSSetting.GetFloatTraits(out step, out min, out max);

            if (SettingMinimum == null)
            {
                SettingMinimum = min;
            }
            if (SettingMaximum == null)
            {
                SettingMaximum = max;
            }

            // Example: traits min -10 and max 10 with no Minimum or Maximum set give a slider
            // range of -10 to 10.
            if (Minimum == Maximum && Minimum == 0)
            {
                Minimum = (double)SettingMinimum;
                Maximum = (double)SettingMaximum;
            }

            PART_Slider.Minimum = Minimum;
            PART_Slider.Maximum = Maximum;
            PART_Slider.Orientation = Orientation;

            this.MouseWheel += new MouseWheelEventHandler(NahimicSettingsSlider_MouseWheel);

            //create animation
            _animation = new DoubleAnimation();
            _animation.Duration = AnimationDuration;
            _animation.Completed += new EventHandler(animation_Completed);

            // Update slider from setting
            SettingsHandler.IsMuted = true;
            // The initial read is muted, and the ValueChanged handler is attached only afterwards,
            // so loading never writes the setting.
            UpdateSlider();
            SettingsHandler.IsMuted = false;
            PART_Slider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(NSSlider_ValueChanged);
            SettingsHandler.IsBlind = false;
        }
        

		void NahimicSettingsSlider_MouseWheel(object sender, MouseWheelEventArgs e)
		{
			var delta = e.Delta;
			// One SmallChange per event whatever the delta's size; Slider keeps Value inside its
			// range.
			if(delta > 0)
			{
				PART_Slider.Value += PART_Slider.SmallChange;
			}
			else if (delta < 0)
			{
				PART_Slider.Value -= PART_Slider.SmallChange;
			}
		}
        /// <summary>
        /// Invoked when slider is unloaded from memory
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            PART_Slider.ValueChanged -= new RoutedPropertyChangedEventHandler<double>(NSSlider_ValueChanged);
            this.MouseWheel -= new MouseWheelEventHandler(NahimicSettingsSlider_MouseWheel);
        }

        private void NSSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Just update setting appropriate
            if (IsSettingValid && !_mute)
            {
                // A running animation takes precedence over a local value, so it is removed first
                // to let the user's value stick.
                BeginAnimation(ValueProperty, null);
                
                // Setting Value calls OnValueChanged, which hands the slider its own value back.
                Value = e.NewValue;
                UpdateNSSetting();
                if (this.ValueChanged != null)
                {
                    this.ValueChanged(this, e);
                }
            }
        }

        #endregion Event Handlers

        #region Event Handlers from base class

        /// <summary>
        /// Method called by other NSCC when setting changed
        /// </summary>
        /// <param name="eSetting">Setting that has changed</param>
        public override void Notify (NahimicSettingsControlLib.ENahimicSetting eSetting)
        {
            // Skips non-float or missing settings, matching the checks in Loaded.
            if (!IsSettingValid)
            {
                return;
            }

            // Temporary redirect setting changes handling
            SettingsHandler.IsBlind = true;

            // Update slider from setting
            UpdateSlider();

            // Stop blinding
            SettingsHandler.IsBlind = false;

        }

        #endregion Event Handlers from base class

        #region Control methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            FormatedSlider slider = GetTemplateChild("PART_Slider") as FormatedSlider;
            if (slider != null)
                this.PART_Slider = slider;
                
        }

        private void UpdateSlider ()
        {
            float float_setting;
            SettingsHandler.NSSetting.GetFloatSetting(out float_setting);
            // Converts the stored setting from the setting range into the slider's range.
            double adjustedValue = NahimicSettingsUtils.Scale(float_setting, (double)SettingMinimum, (double)SettingMaximum, PART_Slider.Minimum, PART_Slider.Maximum);
            double d = adjustedValue - PART_Slider.Value;
            double error = 0.0001;

            // Differences under 0.0001 are ignored. For example, a target of 0.50005 against a
            // slider at 0.5 changes nothing.
            if(Math.Abs(d) < error)
            {
                return;
            }

            if (this._animation != null && this.AnimationDuration.TimeSpan > new TimeSpan(0))
            {
                _animation.From = PART_Slider.Value;
                _animation.To = adjustedValue;
                // Removing before adding keeps a single Completed subscription across repeated
                // calls.
                _animation.Completed -= new EventHandler(animation_Completed);
                _animation.Completed += new EventHandler(animation_Completed);
                // _mute stays true for the whole animation and is cleared by animation_Completed,
                // so intermediate frames never write the setting.
                _mute = true;
                BeginAnimation(ValueProperty, _animation);
            } 
            else
            {
                _mute = true;
                PART_Slider.Value = adjustedValue;
                _mute = false;
            }            
        }

        void animation_Completed(object sender, EventArgs e)
        {
            _mute = false;
        }

        private void UpdateNSSetting ()
        {
            // Don't mess up our view of the world if we're moving things around
            // according to a change in the underlying setting
            if (SettingsHandler.IsMuted || _mute)
            {
                return;
            }

            // Update setting from slider
            float clampedSlider = (float)NahimicSettingsUtils.Scale(PART_Slider.Value,PART_Slider.Minimum,PART_Slider.Maximum,(double)SettingMinimum,(double)SettingMaximum);
            this.SettingsHandler.NSSetting.SetFloatSetting(clampedSlider);
        }

        #endregion Control methods
    }
}
