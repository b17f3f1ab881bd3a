/*
 * Opens a window's native system menu at a given screen point. If the user picks an item, its
 * command is posted back to the window as WM_SYSCOMMAND, so the window acts as if the item was
 * chosen from its own title-bar menu. All native work goes through the NativeMethods wrappers.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace CanisterUI.Commands.TSFWindow
{
    /// <summary>
    /// Provides methods and properties that enable you to manipulate the system menu (also known as the control menu).
    /// </summary>
    public static class SystemMenuManager
    {
        /// <summary>
        /// Displays a context menu.
        /// The  menu is ready to accept input and dispatch commands until it is dismissed.
        /// </summary>
        /// <param name="targetWindow">The target window.</param>
        /// <param name="menuLocation">The menu location.</param>
        public static void ShowMenu(Window targetWindow, Point menuLocation)
        {
            if (targetWindow == null)
            {
                throw new ArgumentNullException("TargetWindow is null.");
            }

            // Convert.ToInt32 rounds each coordinate to the nearest integer; a value outside the
            // int range throws OverflowException, and both coordinates then fall back to 0, the
            // screen's top-left corner.
            int xOffset, yOffset;
            try
            {
                xOffset = Convert.ToInt32(menuLocation.X);
                yOffset = Convert.ToInt32(menuLocation.Y);
            }
            catch (OverflowException)
            {
                xOffset = 0;
                yOffset = 0;
            }

            const uint Uint_WM_SYSCOMMAND = 0x0112;
            const uint Uint_TPM_RETURNCMD = 0x0100;
            const uint Uint_TPM_LEFTALIGN = 0x0000;

            var hWnd = new WindowInteropHelper(targetWindow).Handle;
            var systemMenu = NativeMethods.GetSystemMenu(hWnd, false);

        // With TPM_RETURNCMD the call waits until the menu closes and returns the chosen command
        // ID instead of sending it itself.
        var commandId = NativeMethods.TrackPopupMenuEx(systemMenu,
                                                       Uint_TPM_RETURNCMD | Uint_TPM_LEFTALIGN,
                                                       xOffset,
                                                       yOffset,
                                                       hWnd,
                                                       IntPtr.Zero);
        // Zero means the menu was dismissed without a choice, so nothing is sent.
        if (commandId == 0)
            {
                return;
            }
            // The chosen ID goes in wParam; posting queues the message, so the command runs after
            // this method has returned.
            NativeMethods.PostMessage(hWnd, Uint_WM_SYSCOMMAND, new IntPtr(commandId), IntPtr.Zero);
        }
    }
}
