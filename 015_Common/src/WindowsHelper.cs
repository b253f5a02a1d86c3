using System;
using System.Runtime.InteropServices;

namespace Intuit.LORVIVIO.Common
{
    /// <summary>
    /// Win32 window helpers (Windows only).
    /// </summary>
    public static class WindowsHelper
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Brings the top-level window with this title to the front, if there is one.
        /// </summary>
        public static void ForegroundWindow(string title)
        {
            var hWnd = FindWindow(null, title);
            if (hWnd != IntPtr.Zero)
                SetForegroundWindow(hWnd);
        }
    }
}
