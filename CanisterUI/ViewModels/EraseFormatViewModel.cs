/*
 * Backs the erase dialog: Erase awaits the node's EraseAsync with the typed name and serial, with
 * IsErasing true for the wait, then either closes with true or stays open with an error, while
 * Cancel closes with false. The result is set before the window closes on both paths.
 */
using CommunityToolkit.Mvvm.Input;
using DialogComponent;
using FenleNex.Win.Canister.CanisterEngine.Entities;
using Localization.Properties;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace CanisterUI.ViewModels
{
    /// <summary>
    /// The view model of the <see cref="Views.EraseFormat"/> dialog: formats the tape in the node's drive
    /// with the name and serial given.
    /// </summary>
    public class EraseFormatViewModel : ViewModelBase
    {
        private readonly LtoNode _node;
        private readonly DialogServiceComponent _dialogService;
        private string _tapeName;
        private string _tapeSerial;
        private bool _isErasing;
        private string _errorText;

        public string TapeName
        {
            get { return _tapeName; }
            set { _tapeName = value; OnPropertyChanged(nameof(TapeName)); }
        }

        public string TapeSerial
        {
            get { return _tapeSerial; }
            set { _tapeSerial = value; OnPropertyChanged(nameof(TapeSerial)); }
        }

        public bool IsErasing
        {
            get { return _isErasing; }
            set { _isErasing = value; OnPropertyChanged(nameof(IsErasing)); }
        }

        public string ErrorText
        {
            get { return _errorText; }
            set { _errorText = value; OnPropertyChanged(nameof(ErrorText)); }
        }

        public ICommand EraseClicked { get; }

        public ICommand CancelClicked { get; }

        public EraseFormatViewModel(LtoNode node, DialogServiceComponent dialogService)
        {
            _node = node;
            _dialogService = dialogService;
            // AsyncRelayCommand runs Erase as a task, and by default reports that it cannot
            // execute while an earlier erase is still running.
            EraseClicked = new AsyncRelayCommand(Erase);
            CancelClicked = new RelayCommand(Cancel);
        }

        /// <summary>
        /// Closes the dialog when the tape is formatted; else it stays open, telling so (LtoNode logs why).
        /// </summary>
        private async Task Erase()
        {
            // Removes the message of an earlier failed attempt while the new one runs.
            ErrorText = string.Empty;
            IsErasing = true;
            bool erased = await _node.EraseAsync(TapeName, TapeSerial);
            // Reset before the outcome is checked, so a failure leaves the dialog ready for
            // another try.
            IsErasing = false;
            if (!erased)
            {
                ErrorText = Canister.EraseFormatNotFormatted;
                return;
            }

            _dialogService.DialogCallbackResult = true;
            ((Window)_dialogService.Dialog).Close();
        }

        private void Cancel()
        {
            // False tells the caller that nothing was formatted.
            _dialogService.DialogCallbackResult = false;
            ((Window)_dialogService.Dialog).Close();
        }
    }
}
