using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace PellaRen
{
    /// <summary>
    /// Interaction logic for SonicMapperAboutWindow.xaml
    /// </summary>
    public partial class SonicMapperAboutWindow : Window
    {
        public SonicMapperAboutWindow()
        {
            InitializeComponent ();
        }

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            TextBlock aTextBlock =
                new TextBlock ();

            // Named arguments set left 10, top 20, right 10 and bottom 30, whatever order they are
            // written in.
            aTextBlock.Margin = new Thickness (left: 10, right: 10, bottom: 30, top: 20);
			
            Run textrun = new Run("(C) 2013, ObroDorcomputer.Inc");
            Run hyperlinkrun = new Run("www.briveria.com");
            Run textsonic = new Run("Sonic Radar v" + AppSettings.CurrentVersion);
            Run textdx = new Run("DirectX 9, DirectX 10, DirectX 11");
            Run textgl = new Run("OpenGL");

            Hyperlink hyperlink =
                  new Hyperlink (hyperlinkrun);
            // The handler ignores the event's Uri and always starts the same fixed address;
            // NavigateUri is set so that a click raises RequestNavigate.
            hyperlink.RequestNavigate +=
                new System.Windows.Navigation.RequestNavigateEventHandler (RunWebSite);
            hyperlink.NavigateUri = new Uri ("http://www.briveria.com");

            aTextBlock.Inlines.Add (textsonic);
            aTextBlock.Inlines.Add (Environment.NewLine);
            aTextBlock.Inlines.Add (textdx);
            aTextBlock.Inlines.Add (Environment.NewLine);
            aTextBlock.Inlines.Add (textgl);
            aTextBlock.Inlines.Add (Environment.NewLine);
            aTextBlock.Inlines.Add (textrun);
            aTextBlock.Inlines.Add (Environment.NewLine);
            aTextBlock.Inlines.Add (hyperlink);

            PanelAboutInfo.Children.Add (aTextBlock);
        }
        private void _minimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void _close_Click(object sender, RoutedEventArgs e)
        {
            Close ();
        }

        #region Header PreviewMouseHandle
        private void Header_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove ();
        }
        #endregion // Header PreviewMouseHandle

        #region OK button
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close ();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close ();
        }
        #endregion //OK button

        /// <summary>
        /// UseShellExecute lets the system open the address with its default handler; any failure
        /// is shown in a message box instead of being thrown.
        /// </summary>
        private void RunWebSite(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start (new System.Diagnostics.ProcessStartInfo ("http://www.briveria.com") { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                MessageBox.Show ("Error: " + ex.Message);
            }
        }
    }
}
