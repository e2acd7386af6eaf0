/*
 * Button that resets every setting in its handler's list. The control is enabled only if every
 * setting reports it can be reset, checked once when the control loads.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;

namespace ZaldeNix
{
    [TemplatePart(Name = "PART_Button", Type = typeof(Button))]
    public partial class NahimicSettingsReset : SettingsUserControl
    {
        public NahimicSettingsReset() : base()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            PART_Button.Click += new RoutedEventHandler(PART_Button_Click);
            // IsEnabled is computed once here and is not rechecked after a reset or a setting
            // change.
            IsEnabled = CanBeReset();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            PART_Button.Click -= new RoutedEventHandler(PART_Button_Click);
        }

        /// <summary>
        /// ANDs CanBeReset over all settings: true, false, true gives false, and an empty list
        /// gives true.
        /// </summary>
        private bool CanBeReset()
        {
            bool bRes = true;

            bool bTmp = false;
            foreach (NahimicSettingsControlLib.INSSetting nsSetting in SettingsHandler.NSSettingList)
            {
                nsSetting.CanBeReset(ref bTmp);
                bRes &= bTmp;
            }

            return (bRes);
        }

        private void PART_Button_Click(object sender, RoutedEventArgs e)
        {
            NahimicSettingsControlLib.ENahimicSettingType eType = default(NahimicSettingsControlLib.ENahimicSettingType);
            bool bCanBeReset = false;

            // Reset is called for boolean, float and KS_SETTING_FLOAT_TITANHEXNAHIMICRESTORING
            // settings; any other type is skipped.
            foreach (NahimicSettingsControlLib.INSSetting nsSetting in SettingsHandler.NSSettingList)
            {
                nsSetting.GetType(ref eType);
                nsSetting.CanBeReset(ref bCanBeReset);

                switch (eType)
                {
                    case NahimicSettingsControlLib.ENahimicSettingType.KS_SETTING_BOOL:
                        nsSetting.Reset();

                        break;
                    case NahimicSettingsControlLib.ENahimicSettingType.KS_SETTING_FLOAT:
                        nsSetting.Reset();

                        break;
                    case NahimicSettingsControlLib.ENahimicSettingType.KS_SETTING_FLOAT_TITANHEXNAHIMICRESTORING:
                        nsSetting.Reset();

                        break;
                }
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            Button tmpControl;

            // The template part replaces the generated field only when the template provides it.
            tmpControl = this.GetTemplateChild("PART_Button") as Button;
            if (tmpControl != null)
            {
                this.PART_Button = tmpControl;
            }
            tmpControl = null;
        }
    }
}
