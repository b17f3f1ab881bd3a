/*
 * Creates the transfer page and only loads its layout, so everything it shows comes from the
 * markup and BasePage.
 */
using CanisterUI.ViewModels;
using FenleNex.UIComponents.Helpers;
using System.Windows;
using CanisterUI.Controls;
using CanisterUI.Extensions;
using CanisterUI.State;
using CanisterUI.Configuration;

namespace CanisterUI.Pages
{
    /// <summary>
    /// Interaction logic for TransferPage.xaml
    /// </summary>
    public partial class TransferPage : BasePage
    {
        #region Constructors
        public TransferPage()
        {
            // Reads the compiled markup into this instance.
            this.InitializeComponent();
        }
        #endregion
    }
}
