/*
 * Backs a paid-feature dialog: the constructor copies the title, description and upsell flag into
 * bindable properties and wires four button commands. Two commands only open pages in the default
 * browser and leave the dialog open. The other two record a true or false result on the shared
 * dialog service and then close its window. Every property setter raises PropertyChanged even when
 * the new value equals the old one.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using FenleNex.Win.SharedDependencies.LicenseController.License;
using FenleNex.Win.SharedDependencies.Utilities.Browser;
using FenleNex.Win.SharedDependencies.Utilities.Http;

namespace CanisterUI.ViewModels
{
    public class ProFeatureDialogViewModel : INotifyPropertyChanged
    {
        #region LocalData

        /// <summary>
        /// Shared with the code that opened the dialog; Cancel and Ok write their result here and
        /// close its Dialog, which must be a WPF Window or the cast throws.
        /// </summary>
        private readonly DialogComponent.DialogServiceComponent _dialogService;
        private bool _upsellDialog;
        private string _header;
        private string _description;

        #endregion

        #region FrontEndProperties

        public ICommand LearnMoreClicked { get; set; }
        public ICommand UpgradeToProClicked { get; set; }
        public ICommand CancelClicked { get; set; }
        public ICommand OkClicked { get; set; }

        public bool UpsellDialog
        {
            get => _upsellDialog;
            set
            {
                _upsellDialog = value;
                OnPropertyChanged();
            }
        }

        public string Header
        {
            get => _header;
            set
            {
                _header = value;
                OnPropertyChanged();
            }
        }

        public string Description
        {
            get => _description;
            set
            {
                _description = value;
                OnPropertyChanged();
            }
        }
        #endregion FrontEndProperties

        #region LifeCycle

        /// <summary>
        /// Values go through the property setters, so PropertyChanged fires, but no handler can be
        /// attached to this new instance yet.
        /// </summary>
        public ProFeatureDialogViewModel(string title, string description, bool upsellDialog, DialogComponent.DialogServiceComponent dialogService)
        {
            _dialogService = dialogService;
            Header = title;
            Description = description;
            UpsellDialog = upsellDialog;

            LearnMoreClicked = new RelayCommand(LearnMore);
            UpgradeToProClicked = new RelayCommand(UpgradeToPro);
            CancelClicked = new RelayCommand(Cancel);
            OkClicked = new RelayCommand(Ok);
        }

        #endregion LifeCycle

        #region UserAction

        private static void LearnMore()
        {
            BrowserHelper.OpenInDefaultBrowser("https://vendor.example/products/canister?filter=pro");
        }

        /// <summary>
        /// The product key is read from LicenseController.Instance when the button is clicked, so
        /// the page reflects the license at that moment, paired with a fixed source tag.
        /// </summary>
        private static void UpgradeToPro()
        {
            BrowserHelper.OpenInDefaultBrowser(
                VanityRedirectHelper.Instance.UpgradeToProUrl(LicenseController.Instance.LicenseInformation.ProductKey, "dialog-pro-feature-upgrade-to-pro-btn")
            );
        }

        private void Cancel()
        {
            // The result is stored before Close so it is already set when anything reacting to the
            // window closing reads it.
            _dialogService.DialogCallbackResult = false;
            ((Window)_dialogService.Dialog).Close();
        }

        private void Ok()
        {
            _dialogService.DialogCallbackResult = true;
            ((Window)_dialogService.Dialog).Close();
        }

        #endregion UserAction

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so each setter's bare
        /// OnPropertyChanged() call reports itself.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
