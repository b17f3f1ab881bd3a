using Localization.Properties;
using FenleNex.Win.Canister.Utilities.CanisterSettings;
using FenleNex.Win.SharedDependencies.LicenseController.License;
using FenleNex.Win.SharedDependencies.Utilities.Browser;
using FenleNex.Win.SharedDependencies.Utilities.Formatting;
using FenleNex.Win.SharedDependencies.Utilities.Http;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using CanisterUI.Helpers;
using CommunityToolkit.Mvvm.Input;
using DialogComponent;

namespace CanisterUI.ViewModels
{
    /// <summary>
    ///     The view model for the <see cref="Dialogs.PaidUpdateDialog" />.
    /// </summary>
    public class PaidUpdateViewModel
    {
        private readonly DialogServiceComponent _dialogService;

        /// <summary>
        ///     Initializes a new instance.
        /// </summary>
        /// <param name="dialogService">
        ///     The dialog services.
        /// </param>
        public PaidUpdateViewModel(DialogServiceComponent dialogService)
        {
            _dialogService = dialogService;

            ExtendLicenseClicked = new RelayCommand(ExtendLicense);
            KeepUsingThisVersionClicked = new RelayCommand(KeepUsingThisVersion);
            DownloadRollbackVersionClicked = new RelayCommand(DownloadRollbackVersion);
        }

        /// <summary>
        ///     Gets the command invoked when the "Keep using this version" button is clicked.
        /// </summary>
        public ICommand KeepUsingThisVersionClicked { get; set; }

        /// <summary>
        ///     Gets the command invoked when the "Extend License" button is clicked.
        /// </summary>
        public ICommand ExtendLicenseClicked { get; set; }

        /// <summary>
        ///     Gets the command invoked when the "Download Rollback Version <VERSION>" button is clicked.
        /// </summary>
        public ICommand DownloadRollbackVersionClicked { get; set; }

        /// <summary>
        ///     Gets the application icon to use for the dialog.
        /// </summary>
        public BitmapImage AppIcon => UIDefines.AppIcon;

        /// <summary>
        ///     Gets the description with the latest version inserted.
        /// </summary>
        public string Description => string.Format(Canister.PaidUpdateDialogDescription,
            LicenseController.Instance.AllowedVersion.LatestVersion.Version.ToFriendlyString(false));

        /// <summary>
        ///     Gets the replaced value of the download rollback verison text based on the version described in
        ///     the license controller.
        /// </summary>
        public string DownLoadRollbackVersionText => string.Format(Canister.PaidUpdateDialogGetRollbackVersionButton,
            LicenseController.Instance.AllowedVersion.RollbackVersion.Version.ToFriendlyString(false));

        /// <summary>
        ///     Gets a value indicating whether the version of the rollback is greater than the current version.
        /// </summary>
        public bool ShowDownloadRollbackVersionButton
        {
            get
            {
                var rollbackVersion = LicenseController.Instance.AllowedVersion.RollbackVersion;
                var currentVersion = SettingProvider.Instance.ApplicationVersion;

                var rollbackIsGreaterThan = rollbackVersion.Version > currentVersion;

                return rollbackIsGreaterThan;
            }
        }

        private void ExtendLicense()
        {
            var upgradeUrl = VanityRedirectHelper.Instance.ExtendUrl(
                LicenseController.Instance.LicenseInformation.ProductKey, "dialog-paid-update-extend-btn");

            BrowserHelper.OpenInDefaultBrowser(upgradeUrl);
        }

        private void DownloadRollbackVersion()
        {
            BrowserHelper.OpenInDefaultBrowser(LicenseController.Instance.AllowedVersion.RollbackVersion.DownloadUrl);
        }

        private void KeepUsingThisVersion()
        {
            _dialogService.DialogCallbackResult = false;
            ((Window)_dialogService.Dialog).Close();
        }
    }
}
