/*
 * Message box that hides itself when closed. Its Xonar button also switches Dolby off through
 * DolbyHomeTheaterLib before hiding. Collapsed means the box takes no layout space while hidden.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace UISonicStudioSC
{
    /// <summary>
    /// DolbyMessageBox.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class DolbyMessageBox : UserControl
    {
        public DolbyMessageBox()
        {
            InitializeComponent();            
        }

        private void XonarButton_Click(object sender, RoutedEventArgs e)
        {
            DolbyHomeTheaterLib.SetDolbyState(false);
            this.Visibility = Visibility.Collapsed;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
        }        
    }
}
