/*
 * Backs the license section of the settings pane: it reads license state from the
 * LicenseController singleton and app settings from SettingProvider, then exposes it as bindable
 * properties and commands. UpdateViewModel copies that state into notifying properties; it runs at
 * construction and again after each activate or deactivate action so the view reflects the new
 * license state. Computed properties such as HasExpirationDate read the controller directly, so
 * UpdateViewModel raises their change notifications by hand. Buy, extend, add-activations and
 * upgrade commands only open web pages in the default browser.
 */
using CanisterUI.Helpers;
using CanisterUI.Views;
using CommunityToolkit.Mvvm.Input;
using DialogComponent;
using Localization.Properties;
using CanisterSettings = FenleNex.Win.Canister.Utilities.CanisterSettings;
using FenleNex.Win.Canister.Utilities.CanisterSettings;
using FenleNex.Win.SharedDependencies.LicenseController.License;
using FenleNex.Win.SharedDependencies.LicenseController.License.Types;
using FenleNex.Win.SharedDependencies.UIComponents;
using FenleNex.Win.SharedDependencies.Utilities.Browser;
using FenleNex.Win.SharedDependencies.Utilities.Http;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace CanisterUI.ViewModels {
    public class LicenseSettingsViewModel : ViewModelBase {
        private bool _isTrial;
        private bool _isLicensedOrExpired;
        private string _licenseEmail;
        private string _licenseTypeDescription;
        private string _updatesUntil;
        private string _expirationDateText;
        private bool _updatingLicense;
        private SettingsPaneViewModel _settingsPaneViewModel;

        public ICommand ActivateLicenseClicked { get; set; }
        public ICommand DeactivateLicenseClicked { get; set; }
        public ICommand BuyLicenseClicked { get; set; }
        public ICommand ExtendLicenseClicked { get; set; }
        public ICommand AddActivationsClicked { get; set; }
        public ICommand UpgradeToProClicked { get; set; }

        /// <summary>
        /// Commands are wired before UpdateViewModel runs, so every bound property already has a
        /// value when the view first reads it.
        /// </summary>
        public LicenseSettingsViewModel(SettingsPaneViewModel settingsPaneViewModel) {
            _settingsPaneViewModel = settingsPaneViewModel;
            ActivateLicenseClicked = new RelayCommand(ActivateLicense);
            DeactivateLicenseClicked = new RelayCommand(DeactivateLicense);
            BuyLicenseClicked = new RelayCommand(BuyLicense);
            ExtendLicenseClicked = new RelayCommand(ExtendLicense);
            AddActivationsClicked = new RelayCommand(AddActivations);
            UpgradeToProClicked = new RelayCommand(UpgradeToPro);
            UpdateViewModel();
        }

        /// <summary>
        /// IsTrial is assigned before IsLicensedOrExpired because the second expression reads the
        /// IsTrial property, so a trial install is never shown as licensed or expired.
        /// </summary>
        private void UpdateViewModel() {
            IsTrial = CanisterSettings.SettingProvider.Instance.IsTrial;
            IsLicensedOrExpired = (LicenseController.Instance.LicenseInformation.LicenseActive || LicenseController.Instance.LicenseInformation.LicenseState == LicenseState.LicenseExpired) && !IsTrial;
            LicenseEmail = LicenseController.Instance.LicenseInformation.Email;
            LicenseTypeDescription = CanisterSettings.SettingProvider.Instance.AppName;
            // A missing UpdatesUntil becomes an empty string rather than null. A present value is
            // converted to local time and shown as a two-digit day, full month name and four-digit
            // year.
            UpdatesUntil = LicenseController.Instance.LicenseInformation.UpdatesUntil?.ToLocalTime().ToString("dd MMMM yyyy") ?? string.Empty;
            ExpirationDateText = GenerateExpirationDateText(LicenseController.Instance.LicenseInformation.ExpirationDate);
            // These three properties have no backing fields or setters, so nothing else raises
            // their change events.
            OnPropertyChanged(nameof(HasUpdatesUntil));
            OnPropertyChanged(nameof(HasExpirationDate));
            OnPropertyChanged(nameof(TrialInfoText));
        }

        public BitmapImage AppIcon => UIDefines.AppIcon;
        /// <summary>
        /// Exactly one day left uses the singular resource. Any other count, including zero, is
        /// formatted into the plural resource.
        /// </summary>
        public string TrialInfoText { get { return LicenseController.Instance.LicenseInformation.TrialDaysLeft != 1 ? string.Format(Canister.SettingsLicenseTrialExpiresNDays, LicenseController.Instance.LicenseInformation.TrialDaysLeft) : Canister.SettingsLicenseTrialExpires1Day; } }


        public string LicenseEmail {
            get { return _licenseEmail; }
            set { _licenseEmail = value; OnPropertyChanged(nameof(LicenseEmail)); }
        }

        public string LicenseTypeDescription {
            get { return _licenseTypeDescription; }
            set { _licenseTypeDescription = value; OnPropertyChanged(nameof(LicenseTypeDescription)); }
        }

        /// <summary>
        /// This is false whenever an expiration date exists, so the view shows either the
        /// updates-until line or the expiration line, never both.
        /// </summary>
        public bool HasUpdatesUntil => LicenseController.Instance.LicenseInformation.UpdatesUntil.HasValue && !LicenseController.Instance.LicenseInformation.ExpirationDate.HasValue;
        public string UpdatesUntil {
            get { return _updatesUntil; }
            set { _updatesUntil = value; OnPropertyChanged(nameof(UpdatesUntil)); }
        }

        public bool HasExpirationDate => LicenseController.Instance.LicenseInformation.ExpirationDate.HasValue;
        public string ExpirationDateText {
            get { return _expirationDateText; }
            set { _expirationDateText = value; OnPropertyChanged(nameof(ExpirationDateText)); }
        }

        public bool IsLicensedOrExpired {
            get { return _isLicensedOrExpired; }
            set { _isLicensedOrExpired = value; OnPropertyChanged(nameof(IsLicensedOrExpired)); }
        }
        /// <summary>
        /// This reads the setting live and raises no change event, so the view only sees a new
        /// value when it reads the property again.
        /// </summary>
        public bool IsPro { get { return CanisterSettings.SettingProvider.Instance.IsPro; } }
        public bool IsTrial {
            get { return _isTrial; }
            set { _isTrial = value; OnPropertyChanged(nameof(IsTrial)); }
        }

        /// <summary>
        /// Set to true while an activate or deactivate action is running and reset after the view
        /// model is refreshed.
        /// </summary>
        public bool UpdatingLicense {
            get { return _updatingLicense; }
            set { _updatingLicense = value; OnPropertyChanged(nameof(UpdatingLicense)); }
        }

        /// <summary>
        /// The day count comes from LicenseController.DaysUntilExpired, not from the date passed
        /// in, which is used only for display. Example: a count of 5 selects ExpiresDaysLeft with
        /// the formatted date and 5, and a count of -2 selects Expired.
        /// </summary>
        private string GenerateExpirationDateText(DateTime? expirationDate) {
            if(expirationDate == null) return string.Empty;
			var parsedExpirationDate = expirationDate.Value.ToLocalTime().ToString("dd MMMM yyyy HH:mm");
			var daysLeft = LicenseController.Instance.LicenseInformation.DaysUntilExpired;
            if(daysLeft < 0) return string.Format(Canister.Expired, parsedExpirationDate);
			return daysLeft switch {
                0 => string.Format(Canister.ExpiresToday, parsedExpirationDate),
                1 => string.Format(Canister.ExpiresOneDayLeft, parsedExpirationDate),
                _ => string.Format(Canister.ExpiresDaysLeft, parsedExpirationDate, Convert.ToInt32(daysLeft))
            };
		}

		#region CommandActions
		/// <summary>
		/// The dialog is registered on a new DialogServiceComponent on every click. The result
		/// callback only logs, and only when the result is boolean true; the refresh afterwards
		/// runs in every case.
		/// </summary>
		private async void ActivateLicense() {
            UpdatingLicense = true;

            var createDialogService = new DialogServiceComponent();
            createDialogService.RegisterDialog<ActivateLicenseWindow, ActivateLicenseWindowViewModel>();
            createDialogService.ShowDialog<ActivateLicenseWindowViewModel>(
				result => {
					if (result is bool boolResult && boolResult) Logger.Info("License activated successfully.");
				}
			);

            UpdateViewModel();
            UpdatingLicense = false;
        }

        private async void DeactivateLicense() {
            // Deactivation is wrapped in an action so it runs only from the confirmation dialog's
            // button. On failure the license error is shown over the application's main window,
            // and the view is refreshed either way.
            var deactivate = new Action(async () => {
                UpdatingLicense = true;
                var success = await LicenseController.Instance.DeactivateLicense(false, true);
                if(success)
                    Logger.Info("License deactivated successfully.");                
                else
                    LicenseController.Instance.ShowLicenseError(Application.Current.MainWindow, null);
                UpdateViewModel();
                UpdatingLicense = false;
            });

			// The destructive action sits on the secondary button, and the primary button only
			// cancels, so dismissing the dialog leaves the license active.
			AlertDialog
                .Create(Canister.LicenseConfirmDeactivateTitle, string.Format(Canister.LicenseConfirmDeactivateDescription, CanisterSettings.SettingProvider.Instance.AppName))
		        .WithOwner(ContainingWindow)
		        .WithImage(UIDefines.AppIcon)
                .WithSecondaryButton(Canister.LicenseConfirmDeactivateButton, () => { deactivate(); }, true)
                .WithPrimaryButton(Canister.CancelButton)
                .ShowDialog();
        }

        /// <summary>
        /// Each URL helper gets a distinct tag naming the settings button that opened it. Extend,
        /// add-activations and upgrade also pass the current product key.
        /// </summary>
        private void BuyLicense() => BrowserHelper.OpenInDefaultBrowser(VanityRedirectHelper.Instance.BuyLicenseUrl("settings-buy-btn"));
        private void ExtendLicense() => BrowserHelper.OpenInDefaultBrowser(VanityRedirectHelper.Instance.ExtendUrl(LicenseController.Instance.LicenseInformation.ProductKey, "settings-extend-btn"));
        private void AddActivations() => BrowserHelper.OpenInDefaultBrowser(VanityRedirectHelper.Instance.AddActivationsUrl(LicenseController.Instance.LicenseInformation.ProductKey, "settings-add-activations-btn"));
        private void UpgradeToPro() => BrowserHelper.OpenInDefaultBrowser(VanityRedirectHelper.Instance.UpgradeToProUrl(LicenseController.Instance.LicenseInformation.ProductKey, "settings-upgrade-to-pro-btn"));
        #endregion
    }
}
