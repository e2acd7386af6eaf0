using System;
using System.IO;
using System.Windows;

namespace PellaRen
{
    /// <summary>
    /// Sonic Radar's start: places the application preferences, then shows the main window
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Folder of app.pref, read once by AppSettings: the machine's shared application data, not one user's
        /// </summary>
        public static string settingsFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SonicRadar");

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Created before the main window so that settings saves find the folder; it does
            // nothing when the folder already exists.
            Directory.CreateDirectory(settingsFolderPath);
            new MainWindow().Show();
        }
    }
}
