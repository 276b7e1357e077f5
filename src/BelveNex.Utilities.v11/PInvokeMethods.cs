/*
 * Declares Win32 entry points for checking admin rights, enumerating top-level windows and reading
 * their titles and class names.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace BelveNex.Utilities.v11
{
    /// <summary>Windows API declarations (user32, shell32).</summary>
    public static class PInvokeMethods
    {
        /// <summary>
        /// EnumWindows calls this once per top-level window; returning false stops the enumeration
        /// early.
        /// </summary>
        public delegate bool EnumWindowsCallBackDelegate(int hWnd, int lParam);

        [DllImport("shell32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsUserAnAdmin();

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool EnumWindows(EnumWindowsCallBackDelegate Callback, int lParam);

        /// <summary>
        /// Text must be pre-sized to MaxCount, which counts the terminating null; the return is the
        /// number of characters copied.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int GetWindowText(int hWnd, StringBuilder Text, int MaxCount);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int GetClassName(int hWnd, StringBuilder Text, int MaxCount);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsWindowVisible(int hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool BringWindowToTop(IntPtr hWnd);
    }
}
