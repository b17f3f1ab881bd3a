/*
 * Backs the product-key dialog with two commands that both set the dialog service's
 * DialogCallbackResult and then close the dialog's window; only a successful activation reports
 * true.
 */
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using DialogComponent;
using FenleNex.Win.SharedDependencies.LicenseController.License;
using Localization.Properties;

namespace CanisterUI.ViewModels
{
    /// <summary>
    /// The view model of <see cref="Views.ActivateLicenseWindow" />: activates the product key that
    /// was typed in. On success the dialog closes with true; a refusal stays in the dialog as its
    /// error text.
    /// </summary>
    public class ActivateLicenseWindowViewModel : ViewModelBase
    {
        private readonly DialogServiceComponent _dialogService;
        private string _productKey;
        private string _errorText;

        public ActivateLicenseWindowViewModel(DialogServiceComponent dialogService)
        {
            _dialogService = dialogService;
            ActivateClicked = new RelayCommand(Activate);
            CancelClicked = new RelayCommand(Cancel);
        }

        public ICommand ActivateClicked { get; set; }
        public ICommand CancelClicked { get; set; }

        public string ProductKey
        {
            get => _productKey;
            set { _productKey = value; OnPropertyChanged(nameof(ProductKey)); }
        }

        public string ErrorText
        {
            get => _errorText;
            set { _errorText = value; OnPropertyChanged(nameof(ErrorText)); }
        }

        private async void Activate()
        {
            // Clearing first removes an earlier refusal while the new key is checked. A null key
            // stays null through ?.Trim(), and a key typed with surrounding spaces is sent without
            // them.
            ErrorText = string.Empty;
            if (await LicenseController.Instance.ActivateLicense(ProductKey?.Trim()))
            {
                Logger.Info("License activated.");
                // The result is set before Close, so it is already in place when the window
                // closes.
                _dialogService.DialogCallbackResult = true;
                ((Window)_dialogService.Dialog).Close();
            }
            else
            {
                Logger.Warn("License activation refused.");
                ErrorText = Canister.ActivateLicenseFailed;
            }
        }

        private void Cancel()
        {
            // False lets the caller tell a cancel apart from an activation.
            _dialogService.DialogCallbackResult = false;
            ((Window)_dialogService.Dialog).Close();
        }
    }
}
