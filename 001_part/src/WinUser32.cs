/*
 * FindWindow is private and is reached only through GetWindow. GetWindow passes a null window
 * name, so any window of the given class matches whatever its title, and IntPtr.Zero comes back
 * when none exists.
 */
using System;
using System.Runtime.InteropServices;

namespace UnityWin
{
    /// <summary>
    /// The user32 calls the app makes on its own window.
    /// </summary>
    public static class WinUser32
    {
        /// <summary>
        /// Used with SetWindowLongPtr, GWL_WNDPROC swaps a window's procedure, and CallWindowProc
        /// hands messages on to the procedure that call returned.
        /// </summary>
        public const int GWL_WNDPROC = -4;
        public const uint WM_SYSCOMMAND = 0x0112;
        public const int SC_MINIMIZE = 0xF020;
        public const int SC_MAXIMIZE = 0xF030;
        public const int SC_CLOSE = 0xF060;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// Returns the previous value, which for GWL_WNDPROC is the old window procedure.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtrW")]
        public static extern IntPtr SetWindowLongPtr(HandleRef hWnd, int nIndex, IntPtr dwNewLong);

        [DllImport("user32.dll", EntryPoint = "CallWindowProcW")]
        public static extern IntPtr CallWindowProc(IntPtr lpPrevWndFunc, IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// The window of the given class.
        /// </summary>
        public static IntPtr GetWindow(string className)
        {
            return FindWindow(className, null);
        }
    }
}
