using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using CanisterUI.Commands.TSFWindow;
using CanisterUI.Helpers;
using CanisterUI.Pages;

namespace CanisterUI
{
    /// <summary>
    /// The main window: a custom title bar with the window commands and system menu, the page host
    /// and the navigation bar, both following NavigationProvider.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            DataContext = NavigationProvider.Instance;
            NavigationProvider.Instance.PageChanged += NavigationProvider_PageChanged;
            NavigationProvider.Instance.Start();
            PageHost.Navigate(NavigationProvider.Instance.CurrentPage);
        }

        private void NavigationProvider_PageChanged(object sender, PageChangedEventArgs e)
        {
            PageHost.Navigate(e.NewPage);
        }

        /// <summary>
        /// NavigationProvider alone moves between the pages: the frame keeps no history of its own.
        /// </summary>
        private void PageHost_Navigated(object sender, NavigationEventArgs e)
        {
            while (PageHost.CanGoBack)
            {
                PageHost.RemoveBackEntry();
            }
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            NavigationProvider.Instance.NavigateBack();
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            NavigationProvider.Instance.NavigateForward();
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
