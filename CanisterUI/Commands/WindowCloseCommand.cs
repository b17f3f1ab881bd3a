/*
 * Closes the window passed as the command parameter; any other parameter is ignored, and
 * CanExecute always returns true.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace CanisterUI.Commands
{
    /// <summary>
    /// Window Close Command implementation.
    /// </summary>
    public class WindowCloseCommand : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            if (parameter is Window myWindow)
            {
                myWindow.Close();
            }
        }
    }
}
