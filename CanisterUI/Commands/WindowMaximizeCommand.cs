/*
 * Toggles a window between filling the primary screen's work area and a fixed 1200-wide size by
 * setting its bounds directly. It uses WindowState.Maximized only when the window lies outside the
 * primary screen. The window comes in as the command parameter.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace CanisterUI.Commands
{
    /// <summary>
    /// Window Maximize Command implementation.
    /// </summary>
    public class WindowMaximizeCommand : ICommand
    {
        /// <summary>
        /// Subtracted from the work area size when filling it; the exact height this produces is
        /// also what marks the window as already enlarged.
        /// </summary>
        private const int MAXIMIZE_CORRECTION = 16;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            if (!(parameter is Window myWindow))
            {
                return;
            }

            // A window that is really maximized, for example through the off-screen path below,
            // simply returns to Normal.
            if (myWindow.WindowState == WindowState.Maximized)
            {
                myWindow.WindowState = WindowState.Normal;
                return;
            }

            // Exact equality, so the window counts as enlarged only if its height has not changed
            // since the last enlarge; after any manual resize the next click enlarges again.
            if (myWindow.Height == (SystemParameters.MaximizedPrimaryScreenHeight - MAXIMIZE_CORRECTION))
            {
                // On a short screen, for example a primary height of 768, the height becomes 668;
                // the window is centred horizontally and placed above the vertical centre by
                // dividing the free space by 2.8.
                if (SystemParameters.PrimaryScreenHeight < 800)
                {
                    myWindow.Height = (SystemParameters.PrimaryScreenHeight - 100);
                    myWindow.Width = 1200;

                    myWindow.Left =
                        (SystemParameters.MaximizedPrimaryScreenWidth - myWindow.Width) / 2;
                    myWindow.Top =
                        (SystemParameters.MaximizedPrimaryScreenHeight - myWindow.Height) / 2.8;
                }
                else
                {
                    // For example, with a maximized primary height of 1040, Top is (1040 - 800) /
                    // 2 = 120.
                    myWindow.Height = 800;
                    myWindow.Width = 1200;
                    myWindow.Top =
                        (SystemParameters.MaximizedPrimaryScreenHeight - myWindow.Height) / 2;
                    myWindow.Left =
                        (SystemParameters.MaximizedPrimaryScreenWidth - myWindow.Width) / 2;
                }
            }
            else
            {
                // A window left of or beyond the primary work area is maximized through
                // WindowState instead of being resized onto the primary screen.
                if (myWindow.Left < 0 || myWindow.Left > SystemParameters.MaximizedPrimaryScreenWidth)
                {
                    myWindow.WindowState = WindowState.Maximized;
                    return;
                }

                if (myWindow.Top < 0 || myWindow.Top > SystemParameters.MaximizedPrimaryScreenHeight)
                {
                    myWindow.WindowState = WindowState.Maximized;
                    return;
                }

                // Fills the primary work area less 16 in each dimension, starting from its
                // top-left corner.
                myWindow.Height = (SystemParameters.MaximizedPrimaryScreenHeight - MAXIMIZE_CORRECTION);
                myWindow.Width = (SystemParameters.MaximizedPrimaryScreenWidth - MAXIMIZE_CORRECTION);
                myWindow.Top = 0;
                myWindow.Left = 0;
            }
        }
    }
}
