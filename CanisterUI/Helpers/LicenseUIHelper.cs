using System.Windows;
using FenleNex.Win.Canister.CanisterEngine.Services;
using FenleNex.Win.SharedDependencies.UIComponents;

namespace CanisterUI.Helpers
{
    public static class LicenseUIHelper
    {
        /// <summary>
        /// Shows the "License Expired" dialog. Handles its own button actions.
        /// </summary>
        public static void ShowExpiredDialog(Window owner = null)
        {
            var buyLicenseUrl = FenleNex.Win.SharedDependencies.Utilities.Http.VanityRedirectHelper.Instance.BuyLicenseUrl("dialog-expired-buy-btn");

            AlertDialog.Create(
                    Localization.Properties.Canister.ExpiredTitle,
                    Localization.Properties.Canister.ExpiredDescription)
                .WithOwner(owner ?? Application.Current.MainWindow)
                .WithImage(UIDefines.AppIcon)
                .WithSecondaryButton(Localization.Properties.Canister.ExpiredButtonActivateNew,
                    () => ShowActivateLicenseDialog(owner), isCloseButton: true)
                .WithPrimaryButton(Localization.Properties.Canister.AlertButtonBuyLicense,
                    () => FenleNex.Win.SharedDependencies.Utilities.Browser.BrowserHelper.OpenInDefaultBrowser(buyLicenseUrl), isCloseButton: true)
                .ShowDialog();
        }

        /// <summary>
        /// Shows the Activate License dialog.
        /// </summary>
        /// <param name="owner">The owner window for the dialog (optional, defaults to MainWindow)</param>
        /// <param name="onSuccess">Optional callback to execute after successful license activation</param>
        public static void ShowActivateLicenseDialog(Window owner = null, System.Action onSuccess = null)
        {
            var dialogService = new DialogComponent.DialogServiceComponent();
            dialogService.RegisterDialog<CanisterUI.Views.ActivateLicenseWindow, CanisterUI.ViewModels.ActivateLicenseWindowViewModel>();
            dialogService.ShowDialog<CanisterUI.Views.ActivateLicenseWindow>(
                onClose: (result) =>
                {
                    if (result is bool && (bool)result)
                    {
                        onSuccess?.Invoke();
                    }
                },
                Localization.Properties.Canister.ActivateLicenseWindowTitle,
                UIDefines.AppIcon,
                owner ?? Application.Current.MainWindow);
        }

        /// <summary>
        /// Validates that the license is valid for file transfers.
        /// Shows an error dialog if validation fails.
        /// </summary>
        /// <returns>True if the license is valid, false otherwise</returns>
        public static bool ValidateForTransferWithUI(Window owner = null)
        {
            var result = LicenseValidationHelper.ValidateForTransfer();

            if (!result.IsValid)
            {
                switch (result.FailureReason)
                {
                    case LicenseValidationFailureReason.LicenseExpired:
                        ShowExpiredDialog(owner);
                        break;
                    case LicenseValidationFailureReason.LicenseNotActive:
                        break;
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks if the license is not expired and shows expired dialog if it is.
        /// Useful for operations that should be blocked when expired but don't require a full license.
        /// </summary>
        /// <returns>True if NOT expired, false if expired</returns>
        public static bool CheckNotExpiredWithUI(Window owner = null)
        {
            bool isExpired = LicenseValidationHelper.IsLicenseExpired();

            if (isExpired)
            {
                ShowExpiredDialog(owner);
                return false;
            }

            return true;
        }
    }
}
