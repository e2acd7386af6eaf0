using System.Runtime.InteropServices;

namespace Win32Helpers
{
    /// <summary>
    /// Provides help to perform "Win32" calls
    /// </summary>
    public  class Shell
    {
        /// <summary> 
        /// Needs to be set to allow customized taskbar and start menu
        /// Even if this is not MSDN compliant, we need to use it in order for Taskbar Grouping to
        /// work with WPF
        /// </summary>
        [DllImport("shell32.dll", SetLastError = true)]
        public static extern void SetCurrentProcessExplicitAppUserModelID(
        [MarshalAs(UnmanagedType.LPWStr)] string AppID);
    }
}
