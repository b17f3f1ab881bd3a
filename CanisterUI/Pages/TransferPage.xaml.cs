/*
 * Creates the transfer page and only loads its layout, so everything it shows comes from the
 * markup and BasePage.
 */
using CanisterUI.ViewModels;
using System.Windows;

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
