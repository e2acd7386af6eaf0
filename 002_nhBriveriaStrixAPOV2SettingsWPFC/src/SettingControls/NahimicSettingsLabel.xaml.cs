/*
 * Displays the current value of one setting as label text, choosing how to read it from the
 * setting's type. Loaded fills in the setting's own range from its traits. When no display range
 * was given, Loaded also copies that range to the display range, and then it draws the label.
 * Float values pass through NahimicSettingsUtils.Scale from the setting range to the display
 * range, while integer and boolean values are shown unchanged. Notify rereads and redraws on every
 * callback.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using NahimicSettingsControlLib;

namespace ZaldeNix
{
    /// <summary>
    /// Interaction logic for NahimicSettingsLabel.xaml
    /// </summary>
    [TemplatePart(Name = "PART_Label", Type = typeof(Label))]
    public partial class NahimicSettingsLabel : SettingsUserControl
    {

        /// <summary>
        /// Display range in the units shown on screen; when Minimum and Maximum are both left at 0,
        /// Loaded replaces them with the setting range.
        /// </summary>
        public static readonly DependencyProperty MinProperty =
            DependencyProperty.Register("Minimum", typeof(double), typeof(NahimicSettingsLabel), new UIPropertyMetadata(0.0));

        public static readonly DependencyProperty MaxProperty =
            DependencyProperty.Register("Maximum", typeof(double), typeof(NahimicSettingsLabel), new UIPropertyMetadata(0.0));

        /// <summary>
        /// Setting range as the settings API reports it. Null means not yet known, and Loaded fills
        /// it from the traits unless markup already supplied a value.
        /// </summary>
        public static readonly DependencyProperty SettingMinProperty =
            DependencyProperty.Register("SettingMinimum", typeof(double?), typeof(NahimicSettingsLabel), new UIPropertyMetadata(null));

        public static readonly DependencyProperty SettingMaxProperty =
            DependencyProperty.Register("SettingMaximum", typeof(double?), typeof(NahimicSettingsLabel), new UIPropertyMetadata(null));

        /// <summary>
        /// Minimum value of the setting slider in settings API unit
        /// </summary>
        public double Minimum
        {
            get { return (double)GetValue(MinProperty); }
            set { SetValue(MinProperty, value); }
        }

        /// <summary>
        /// Maximum value of the setting slider in settings API unit
        /// </summary>
        public double Maximum
        {
            get { return (double)GetValue(MaxProperty); }
            set { SetValue(MaxProperty, value); }
        }

        /// <summary>
        /// Minimum value of the setting knonw from Settings API
        /// </summary>
        public double? SettingMinimum
        {
            get { return (double?)GetValue(SettingMinProperty); }
            set { SetValue(SettingMinProperty, value); }
        }

        /// <summary>
        /// Maximum value of the setting knonw from Settings API
        /// </summary>
        public double? SettingMaximum
        {
            get { return (double?)GetValue(SettingMaxProperty); }
            set { SetValue(SettingMaxProperty, value); }
        }
        
        /// <summary>
        /// NahimicSettingsLabel constructor
        /// </summary>
        public NahimicSettingsLabel() : base()
        {
            
            
            InitializeComponent();
        }


        #region EventHandlers

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            var SettingType = default(ENahimicSettingType);
            // The type decides which traits and which getter apply; for a boolean setting, no
            // range is read.
            SettingsHandler.NSSetting.GetType(ref SettingType);
            
            switch (SettingType)
            {
                case ENahimicSettingType.ENS_SETTING_TYPE_FLOAT:
                    {
                        float fValue, fMin, fMax;
                        // Only the bounds are used here; fValue is discarded, and UpdateLabel
                        // reads the value again.
                        SettingsHandler.NSSetting.GetFloatTraits(out fValue, out fMin, out fMax);
                        
                        // A range given in markup takes precedence over the traits, one bound at a
                        // time.
                        if (!SettingMinimum.HasValue)
                            SettingMinimum = fMin;

                        if (!SettingMaximum.HasValue)
                            SettingMaximum = fMax;

                        // Both at zero counts as unset. Example: traits of -12 to 12 with Minimum
                        // and Maximum left at 0 give a display range of -12 to 12. Minimum 0 and
                        // Maximum 100 from markup are kept, and so are Minimum 5 and Maximum 5,
                        // because they are not 0.
                        if (Minimum == Maximum && Minimum == 0) //auto-set
                        {
                            Minimum = SettingMinimum.Value;
                            Maximum = SettingMaximum.Value;
                        }
                        break;
                    }
                case ENahimicSettingType.ENS_SETTING_TYPE_INT64:
                    {
                        int iValue, iMin, iMax;
                        // Integer traits follow the same rules as the float branch; the range is
                        // stored in the properties, but UpdateLabel shows the raw integer.
                        SettingsHandler.NSSetting.GetLongTraits(out iValue, out iMin, out iMax);
                        
                        if (!SettingMinimum.HasValue)
                            SettingMinimum = iMin;

                        if (!SettingMaximum.HasValue)
                            SettingMaximum = iMax;

                        if (Minimum == Maximum && Minimum == 0) //auto-set
                        {
                            Minimum = SettingMinimum.Value;
                            Maximum = SettingMaximum.Value;
                        }
                        break;
                    }
                case ENahimicSettingType.ENS_SETTING_TYPE_BOOL:
                    break;
            }
            // Drawn after the ranges are settled, because the float branch of UpdateLabel needs
            // SettingMinimum and SettingMaximum to have values.
            UpdateLabel();
        }

        private void UpdateLabel()
        {
            var SettingType = default(ENahimicSettingType);
            // The type is read again on each refresh rather than cached from Loaded.
            SettingsHandler.NSSetting.GetType(ref SettingType);

            switch (SettingType)
            {
                case ENahimicSettingType.ENS_SETTING_TYPE_FLOAT:
                    {
                        float fValue = 0;
                        SettingsHandler.NSSetting.GetFloatSetting(out fValue);

                        // Converts from the setting range to the display range; after an auto-set,
                        // both ranges are the same pair of bounds.
                        double value = NahimicSettingsUtils.Scale(fValue,
                            SettingMinimum.Value, SettingMaximum.Value,
                            Minimum, Maximum);

                        PART_Label.Content = value;

                        break;
                    }
                case ENahimicSettingType.ENS_SETTING_TYPE_INT64:
                    {
                        int iValue = 0;
                        SettingsHandler.NSSetting.GetLongSetting(out iValue);
                        // Integers are shown without scaling.
                        PART_Label.Content = iValue;
                        break;
                    }
                case ENahimicSettingType.ENS_SETTING_TYPE_BOOL:
                    {
                        bool bValue = false;
                        SettingsHandler.NSSetting.GetBoolSetting(out bValue);
                        // The label content is the bool itself, so it shows the bool's text form.
                        PART_Label.Content = bValue;
                        break;
                    }
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        #endregion

        /// <summary>
        /// OnApplyTemplate
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Label pPartLabel = this.GetTemplateChild("PART_Label") as Label;
            if (pPartLabel != null)
            {
                // Keeps the reference set by InitializeComponent when the template lacks
                // PART_Label.
                PART_Label = pPartLabel;
            }
        }

        #region INSCallbackHandler Members
        /// <summary>
        /// Event triggered when a notification occurs
        /// </summary>
        /// <param name="eSetting">Setting notification</param>
        public override void Notify(ENahimicSetting eSetting)
        {
            // Redraws fully regardless of which setting changed; IsBlind covers only the refresh.
            SettingsHandler.IsBlind = true;
            
            UpdateLabel();
            
            SettingsHandler.IsBlind = false;
        }
        #endregion

    }
}
