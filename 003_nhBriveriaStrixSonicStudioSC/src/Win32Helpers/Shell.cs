/*
 * Declares shell32's SetCurrentProcessExplicitAppUserModelID so managed code can set this
 * process's AppUserModelID.
 */
using System.Runtime.InteropServices;


namespace Win32Helpers
{
    public class Shell
    {
        [DllImport("shell32.dll", SetLastError = true)]
        public static extern void SetCurrentProcessExplicitAppUserModelID([MarshalAs(UnmanagedType.LPWStr)] string AppID);
    }
}
