using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using CanisterUI.Pages;
using CanisterUI.ViewModels;
using CanisterUI.Views;
using DialogComponent;
using FenleNex.Win.Canister.CanisterEngine.Enums;
using FenleNex.Win.Canister.CanisterEngine.Services;
using FenleNex.Win.Canister.Utilities.CanisterSettings;
using FenleNex.Win.Canister.Utilities.Resources.Types;
using FenleNex.Win.SharedDependencies.LicenseController.License;
using Localization.Properties;
using log4net;

namespace CanisterUI.Helpers
{
    /// <summary>
    /// Moves the main window between its pages: the preflight checks first, then the steps of the
    /// mode (SettingProvider.CanisterMode), which end with the transfers. Each page is made once,
    /// when the main window starts the navigation, and kept.
    /// </summary>
    public class NavigationProvider : INotifyPropertyChanged
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

        private static NavigationProvider s_instance;
        public static NavigationProvider Instance => s_instance ??= new NavigationProvider();

        private readonly Dictionary<ApplicationPage, BasePage> _pages = new();
        private NavigationProperties _navigationProperties;

        public BasePage CurrentPage { get; private set; }

        /// <summary>
        /// What the navigation bar shows; each page's view model sets it when its page is shown.
        /// </summary>
        public NavigationProperties NavigationProperties
        {
            get => _navigationProperties;
            private set
            {
                _navigationProperties = value;
                OnPropertyChanged(nameof(NavigationProperties));
            }
        }

        public event EventHandler<PageChangedEventArgs> PageChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        private NavigationProvider()
        {
            SettingProvider.Instance.PropertyChanged += SettingProvider_PropertyChanged;
        }

        /// <summary>
        /// Shows the preflight checks, then makes the other pages, so that their view models
        /// follow PageChanged from the start. The first page raises no PageChanged.
        /// </summary>
        public void Start()
        {
            CurrentPage = CreatePage(ApplicationPage.PREFLIGHTCHECKS);
            OnPropertyChanged(nameof(CurrentPage));
            foreach (var pageType in Enum.GetValues<ApplicationPage>())
            {
                if (!_pages.ContainsKey(pageType))
                {
                    CreatePage(pageType);
                }
            }
        }

        public void SetNavigationProperties(NavigationProperties navigationProperties)
        {
            NavigationProperties = navigationProperties;
        }

        /// <summary>
        /// The next step of the mode. After the preflight checks the licence decides: without an
        /// active licence the unlicensed page follows, or the upgrade page when it has expired.
        /// </summary>
        public void NavigateForward()
        {
            var pageType = CurrentPage.PageType;
            if (pageType == ApplicationPage.PREFLIGHTCHECKS && !LicenseController.Instance.LicenseInformation.LicenseActive)
            {
                Navigate(LicenseValidationHelper.IsLicenseExpired() ? ApplicationPage.UPGRADELICENSE : ApplicationPage.UNLICENSED, Direction.Forward);
                return;
            }

            var steps = Steps(SettingProvider.Instance.CanisterMode);
            var index = Array.IndexOf(steps, pageType);
            if (index >= 0 && index < steps.Length - 1)
            {
                Navigate(steps[index + 1], Direction.Forward);
            }
        }

        /// <summary>
        /// The step before; from the transfers, the first step of the mode, where a new source is
        /// chosen; from the first step of a mode and from the licence pages, the preflight checks,
        /// which then run again.
        /// </summary>
        public void NavigateBack()
        {
            var steps = Steps(SettingProvider.Instance.CanisterMode);
            var index = Array.IndexOf(steps, CurrentPage.PageType);
            Navigate(index == steps.Length - 1 ? steps[1] : index > 0 ? steps[index - 1] : ApplicationPage.PREFLIGHTCHECKS, Direction.Back);
        }

        /// <summary>
        /// Leaves the preflight checks after <paramref name="delay"/> ms, unless the user has
        /// left them by then.
        /// </summary>
        public async void AutoProceedFromCPC(int delay)
        {
            await Task.Delay(delay);
            if (CurrentPage.PageType == ApplicationPage.PREFLIGHTCHECKS)
            {
                NavigateForward();
            }
        }

        /// <summary>
        /// Tells that a feature needs Canister Pro and offers the upgrade; with an expired licence
        /// it tells that instead.
        /// </summary>
        public void ShowProFeatureAlert(ProFeature proFeature, bool isExpired)
        {
            Logger.Info($"Pro feature {proFeature} asked for, licence expired: {isExpired}");
            var dialogService = new DialogServiceComponent();
            var viewModel = new ProFeatureDialogViewModel(Canister.ProFeatureDialogTitle,
                isExpired ? Canister.ProFeatureDialogExpiredDescription : Canister.ProFeatureDialogDescription,
                !isExpired, dialogService);
            dialogService.ShowDialog(new ProFeatureDialog { DataContext = viewModel }, null, Canister.ProFeatureDialogTitle, UIDefines.AppIcon, Application.Current.MainWindow);
        }

        private static ApplicationPage[] Steps(CanisterMode canisterMode)
        {
            return canisterMode switch
            {
                CanisterMode.Retrieve => new[] { ApplicationPage.PREFLIGHTCHECKS, ApplicationPage.DISKS, ApplicationPage.DROPZONE, ApplicationPage.TRANSFERS },
                CanisterMode.Migrate => new[] { ApplicationPage.PREFLIGHTCHECKS, ApplicationPage.DISKS, ApplicationPage.MIGRATE, ApplicationPage.TRANSFERS },
                _ => new[] { ApplicationPage.PREFLIGHTCHECKS, ApplicationPage.DROPZONE, ApplicationPage.DISKS, ApplicationPage.TRANSFERS },
            };
        }

        private BasePage CreatePage(ApplicationPage pageType)
        {
            BasePage page = pageType switch
            {
                ApplicationPage.PREFLIGHTCHECKS => new PreflightChecksPage(),
                ApplicationPage.DROPZONE => new DropZonePage(),
                ApplicationPage.DISKS or ApplicationPage.MIGRATE => new DiskPage(),
                ApplicationPage.TRANSFERS => new TransferPage(),
                ApplicationPage.UNLICENSED => new UnlicensedPage(),
                _ => new UpgradeLicensePage(),
            };
            page.PageType = pageType;
            _pages[pageType] = page;
            return page;
        }

        /// <summary>
        /// Shows the page on the UI thread. The bar is cleared down to a back button (when there is
        /// a page before) before PageChanged, so that the new page's view model sets its own.
        /// </summary>
        private void Navigate(ApplicationPage pageType, Direction direction)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                var oldPage = CurrentPage;
                var newPage = _pages[pageType];
                if (newPage == oldPage)
                {
                    return;
                }

                Logger.Info($"Navigating {direction} from {oldPage.PageType} to {pageType}");
                CurrentPage = newPage;
                OnPropertyChanged(nameof(CurrentPage));
                NavigationProperties = new NavigationProperties(false, pageType != ApplicationPage.PREFLIGHTCHECKS, false, string.Empty, false, string.Empty, false);
                PageChanged?.Invoke(this, new PageChangedEventArgs(oldPage, newPage, direction));
            });
        }

        /// <summary>
        /// Each mode has its own steps: a new mode starts at its first step.
        /// </summary>
        private void SettingProvider_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SettingProvider.CanisterMode) && CurrentPage != null &&
                CurrentPage.PageType is not (ApplicationPage.PREFLIGHTCHECKS or ApplicationPage.UNLICENSED or ApplicationPage.UPGRADELICENSE))
            {
                Navigate(Steps(SettingProvider.Instance.CanisterMode)[1], Direction.Back);
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
