/*
 * Minimises the window passed as the command parameter; any other parameter does nothing, and
 * CanExecute always returns true.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace CanisterUI.Commands
{
    /// <summary>
    /// Window Minimize Command implementation.
    /// </summary>
    public class WindowMinimizeCommand : ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            if (parameter is Window myWindow)
            {
                // Only the state changes, so restoring the window brings back its earlier size and
                // position.
                myWindow.WindowState = WindowState.Minimized;
            }
        }
    }
}
