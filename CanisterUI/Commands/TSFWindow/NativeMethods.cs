/*
 * Declares three user32 functions for P/Invoke: fetching a window's system menu, showing a popup
 * menu at screen coordinates, and posting a message to a window without waiting for it.
 */
using System;
using System.Runtime.InteropServices;

namespace CanisterUI.Commands.TSFWindow
{
    /// <summary>
    /// The user32 calls that SystemMenuManager makes.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// With bRevert false the window's current system menu handle comes back; true resets the
        /// menu instead.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll")]
        internal static extern uint TrackPopupMenuEx(IntPtr hMenu, uint uFlags, int x, int y, IntPtr hWnd, IntPtr lptpm);

        [DllImport("user32.dll")]
        internal static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);
    }
}
