using System.Windows;
using System.Windows.Input;
using CanisterUI.Commands.TSFWindow;

namespace CanisterUI
{
    /// <summary>
    /// The main window: a custom title bar with the window commands and system menu, and the page host.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
                WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
            else
                DragMove();
        }

        private void TitleBar_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            SystemMenuManager.ShowMenu(this, PointToScreen(e.GetPosition(this)));
        }
    }
}
