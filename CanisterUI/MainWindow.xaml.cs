using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using CanisterUI.Commands.TSFWindow;
using CanisterUI.Helpers;
using CanisterUI.Pages;
using CanisterUI.ViewModels;
using CanisterUI.Views;
using CommandAutomation;
using DialogComponent;
using FenleNex.Win.Canister.CanisterEngine.Services;
using FenleNex.Win.Canister.Utilities.CanisterSettings;
using FenleNex.Win.Canister.Utilities.Resources.Types;
using FenleNex.Win.SharedDependencies.LicenseController.License;
using FenleNex.Win.SharedDependencies.UpdateController;

namespace CanisterUI
{
    /// <summary>
    /// The main window: a custom title bar with the mode control, the window commands and system
    /// menu, the page host and the navigation bar, both following NavigationProvider.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            ModeControl.SelectedIndex = (int)SettingProvider.Instance.CanisterMode;
            SettingProvider.Instance.PropertyChanged += SettingProvider_PropertyChanged;

            DataContext = NavigationProvider.Instance;
            NavigationProvider.Instance.PageChanged += NavigationProvider_PageChanged;
            NavigationProvider.Instance.Start();
            PageHost.Navigate(NavigationProvider.Instance.CurrentPage);
            Loaded += MainWindow_Loaded;
        }

        /// <summary>
        /// Joins the canister:// commands to this window, then runs the commands that waited for it.
        /// </summary>
        private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var automation = CommandAutomationProvider.Instance;
            automation.ActivateWindowDelegate = BringToFront;
            automation.ActivateLicenseDelegate = LicenseController.Instance.ActivateLicense;
            automation.ActivateOfflineDelegate = LicenseController.Instance.ActivateOffline;
            automation.DeactivateLicenseDelegate = () => LicenseController.Instance.DeactivateLicense(false, true);
            automation.CheckForUpdatesDelegate = () => UpdateController.Instance.CheckForUpdates();
            automation.AddArchiveDelegate = async (sources, tape, folder, token) =>
                (await TransferOrchestrationService.Instance.AddArchiveAsync(sources, tape, folder, token)).Success;
            automation.AddRetrieveDelegate = async (sources, tape, path, token) =>
                (await TransferOrchestrationService.Instance.AddRetrieveAsync(sources, tape, path, token)).Success;
            automation.GetTapesDelegate = async (path, token) =>
                (await TransferOrchestrationService.Instance.GetTapesAsync(path, token)).Success;
            automation.Owner = this;
            await automation.ProcessCommands();
        }

        private void BringToFront()
        {
            if (WindowState == WindowState.Minimized)
                WindowState = WindowState.Normal;
            Activate();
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

        private void ModeControl_SelectionChanged(object sender, Views.Controls.SelectionChangedEventArgs e)
        {
            SettingProvider.Instance.CanisterMode = (CanisterMode)e.NewIndex;
        }

        /// <summary>
        /// The mode control shows the mode that the setting reads back (Migrate without Pro reads
        /// as Archive), once its own selection change is over.
        /// </summary>
        private void SettingProvider_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SettingProvider.CanisterMode))
            {
                Dispatcher.BeginInvoke(() => ModeControl.SelectedIndex = (int)SettingProvider.Instance.CanisterMode);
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

        /// <summary>
        /// The settings pane opens in a dialog of its own, at its General tab.
        /// </summary>
        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            var dialogService = new DialogServiceComponent();
            dialogService.ShowDialog(new SettingsPane { DataContext = new SettingsPaneViewModel(SettingsTab.General, dialogService) },
                null, Localization.Properties.Canister.SettingsTitle, UIDefines.AppIcon, this);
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
