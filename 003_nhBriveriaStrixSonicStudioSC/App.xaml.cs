/*
 * Loads the associated theme into the application resources, then creates and shows the main
 * window.
 */
using System.Windows;

namespace UISonicStudioSC
{
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            ThemeLoader.LoadAssociatedTheme(Resources);
            new MainWindow().Show();
        }
    }
}
