/*
 * Constructs the page for the unlicensed state by loading its markup layout; it adds nothing to
 * BasePage.
 */
using System.Windows;
using CanisterUI.Helpers;
using CanisterUI.ViewModels;

namespace CanisterUI.Pages
{
    /// <summary>
    /// Interaction logic for UnlicensedPage.xaml
    /// </summary>
    public partial class UnlicensedPage : BasePage
    {
        #region Constructors
        public UnlicensedPage()
        {
            // The layout is loaded here, before the page can be displayed.
            this.InitializeComponent();
        }
        #endregion
    }
}
