/*
 * Declares the user32 calls BorderlessWindow uses to read and write a window's style bits and to
 * move and size the native window. It also holds the style index and the WS_POPUP and WS_DLGFRAME
 * flags that BorderlessWindow combines.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace QBPOSShell.Presentation.Chrome  {
    /// <summary>
    /// Defines the Native methods used by this sample.
    /// </summary>
    internal static class NativeMethods  {
        /// <summary>
        /// SetLastError lets a caller read the failure code through Marshal.GetLastWin32Error after
        /// a false return.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true, CallingConvention = CallingConvention.Winapi)]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, int uFlags);

        [DllImport("USER32.DLL", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Winapi)]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex,uint dwNewLong);

        [DllImport("USER32.DLL", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Winapi)]
        public static extern uint GetWindowLong(IntPtr hWnd, int nIndex);

        public static int GWL_STYLE = -16;
        public static uint WS_DLGFRAME = 0x00400000;
        public static uint WS_POPUP = 0x80000000;
    }
}
