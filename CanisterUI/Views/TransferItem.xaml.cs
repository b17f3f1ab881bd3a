using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using CanisterUI.Helpers;
using CanisterUI.ViewModels;
using DialogComponent;
using FenleNex.Win.Canister.CanisterEngine;
using FenleNex.Win.Canister.CanisterEngine.Interfaces;
using Localization.Properties;

namespace CanisterUI.Views
{
    /// <summary>
    /// Interaction logic for TransferItem.xaml
    /// </summary>
    public partial class TransferItem : UserControl
    {
        public TransferItem()
        {
            InitializeComponent();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            ((ITransfer)DataContext).Cancel();
        }

        /// <summary>
        /// Opens the transfer's log, once the transfer has written one.
        /// </summary>
        private void TransferLogButton_Click(object sender, RoutedEventArgs e)
        {
            string transferLogFile = ((ITransfer)DataContext).TransferLogFile;
            if (File.Exists(transferLogFile))
            {
                Process.Start(new ProcessStartInfo(transferLogFile) { UseShellExecute = true });
            }
        }

        /// <summary>
        /// Formats the tape that a spanning transfer waits for, in the drive of its previous part.
        /// </summary>
        private void FormatButton_Click(object sender, RoutedEventArgs e)
        {
            var ltoNode = CanEngineProvider.Instance.GetLtoNodeByDriveInfo(((ITransfer)DataContext).SpanningDriveInfo);
            if (ltoNode == null)
            {
                return;
            }

            var dialogService = new DialogServiceComponent();
            var eraseFormat = new EraseFormat { DataContext = new EraseFormatViewModel(ltoNode, dialogService) };
            dialogService.ShowDialog(eraseFormat, null, Canister.FormatTapeTitle, UIDefines.AppIcon, Window.GetWindow(this));
        }
    }
}
