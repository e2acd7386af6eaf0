/*
 * Code-behind for a help window with its own minimize, close and OK buttons, a draggable window
 * bar and a link handler that starts a browser process. The startup checkbox state is read and
 * written through AppSettings.ShowHelpWindowAtStartup, so each access goes to the application's
 * settings file.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;
using System.Windows;


namespace PellaRen
{
    /// <summary>
    /// Interaction logic for HelpWindow.xaml
    /// </summary>
    public partial class HelpWindow : Window
    {
        public HelpWindow()
        {
            // Set before InitializeComponent because this auto-property raises no change
            // notification, so a later assignment would not reach anything bound to it during
            // loading.
            CheckBoxVisibility = Visibility.Visible;
            InitializeComponent();
        }
        public HelpWindow(bool displayCheckBox)
        {
            // Hidden, unlike Collapsed, still reserves the checkbox's layout space.
            if(displayCheckBox)
                CheckBoxVisibility = Visibility.Visible;
            else
                CheckBoxVisibility = Visibility.Hidden;

            InitializeComponent();
        }
        
        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            
        }

        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void WindowBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void RunWebSite(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("http://www.vendor.example");
            }
            catch (Exception ex)
            {
                // Launch errors are shown to the user instead of propagating out of the link
                // handler.
                MessageBox.Show("Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Should the Help window be displayed on user application startup?
        /// </summary>
        public bool ShowAtStartup
        {
            // Returns true when the settings file or its entry is missing, or when the file cannot
            // be read, because that is the default passed in AppSettings.
            get { return AppSettings.ShowHelpWindowAtStartup; }
            set { AppSettings.ShowHelpWindowAtStartup = value;}
        }

        /// <summary>
        /// Inverse of ShowAtStartup, used by the startup checkbox
        /// </summary>
        public bool DontShowAtStartup
        {
            get { return !ShowAtStartup; }
            // Setting this to true stores ShowHelpWindowAtStartup as false.
            set { ShowAtStartup = !value; }
        }

        /// <summary>
        /// Key to control the Display of the CheckBox
        /// </summary>
        public Visibility CheckBoxVisibility
        {
            get;
            set;
        }
    }
}
