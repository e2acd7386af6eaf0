/*
 * Configuration panel whose only code-behind action is to hide itself, collapsed, when OK is
 * pressed.
 */
using System.Windows;
using System.Windows.Controls;
using AudioDeviceManager;

namespace UISonicStudioSC
{
    /// <summary>
    /// ROGControlConfig.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ROGControlConfig : UserControl
    {       
        public ROGControlConfig()
        {
            InitializeComponent();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
        }
    }
}
