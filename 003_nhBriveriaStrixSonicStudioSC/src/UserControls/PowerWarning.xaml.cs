/*
 * Warning overlay whose title and text are set by the caller; pressing OK hides it and then closes
 * the main window. SetMainWindow must be called before OK is pressed, because the OK handler
 * reaches the window's dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace UISonicStudioSC
{
    /// <summary>
    /// PowerWarning.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class PowerWarning : UserControl
    {
        private MainWindow _mainWindow;

        public PowerWarning()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        public void SetMainWindow(MainWindow mainWindow)
        {
            _mainWindow = mainWindow;
        }

        /// <summary>
        /// Fills both text blocks directly, so a later call replaces the earlier title and message.
        /// </summary>
        public void SetMessage(string title, string msg)
        {
            PowerWarningTitle.Text = title;
            PowerWarningTextBlock.Text = msg;
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
            // Close is queued on the dispatcher, so it runs after this click has finished. Any
            // exception thrown by Close is discarded.
            _mainWindow.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() =>
                {
                    try
                    {
                        if (_mainWindow != null)
                        {
                            _mainWindow.Close();
                        }
                    }
                    catch
                    {
                    }
                }           
            ));
        }
    }
}
