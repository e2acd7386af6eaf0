/*
 * Exposes a Dolby Home Theater entry point in which the init and state calls are fixed stubs that
 * report failure, and launching the Dolby UI is the only real action.
 */
using System;

namespace UISonicStudioSC
{ 
    class DolbyHomeTheaterLib
    {

        public static bool InitializeDolbyHomeTheater(MainWindow mainWindow) { return false; }

        public static bool GetDolbyState(out bool boolState)
        {
            boolState = false;
            return false;
        }

        public static bool SetDolbyState(bool boolState) { return false; }

        public static void OpenDolbyHomeTheaterUI()
        {
            try
            {
                String path = "";
                // A 64-bit process, or a 32-bit process under WOW64 where PROCESSOR_ARCHITEW6432
                // is set, both look under the x86 Program Files folder.
                if (8 == System.IntPtr.Size || !String.IsNullOrEmpty(System.Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432")))
                {
                    path = System.Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                }
                else
                {
                    path = System.Environment.GetEnvironmentVariable("ProgramFiles");
                }
                System.Diagnostics.Process.Start(path + "\\Dolby Home Theater v4\\pcee4e.exe");  // start DHT UI
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Error: " + ex.Message);
            }

        }
    }

}
