/*
 * Hands the ApplicationInfo used as DataContext to each of seven named key controls every time the
 * DataContext changes, so each control captures and resets shortcuts on that same object.
 */
using System.Windows;

namespace PellaRen
{
    /// <summary>
    /// Interaction logic for HotkeysSettingsControl.xaml
    /// </summary>
    public partial class HotkeysSettingsControl : BaseTabControl
    {
        public HotkeysSettingsControl()
        {
            this.InitializeComponent();
            this.DataContextChanged += this.HotkeysSettingsControl_DataContextChanged;
        }

        /// <summary>
        /// The cast throws if DataContext is another type; a null DataContext passes through as
        /// null to every control.
        /// </summary>
        private void HotkeysSettingsControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.HideShowKey.ApplicationInfo = (ApplicationInfo)DataContext;
            this.SwitchEnhancerKey.ApplicationInfo = (ApplicationInfo)DataContext;
            this.ActivateAudiodFilteringKey.ApplicationInfo = (ApplicationInfo)DataContext;
            this.IncreaseOpacityKey.ApplicationInfo = (ApplicationInfo)DataContext;
            this.DecreaseOpacityKey.ApplicationInfo = (ApplicationInfo)DataContext;
            this.SwitchRadarPositionKey.ApplicationInfo = (ApplicationInfo)DataContext;
            this.SwitchRadarSizeKey.ApplicationInfo = (ApplicationInfo)DataContext;
        }


    }
}
