/*
 * Code-behind for the preflight checks page, which only loads its markup layout when it is
 * constructed.
 */
using CanisterUI.ViewModels;
using System.Windows;

namespace CanisterUI.Pages
{
    /// <summary>
    /// Interaction logic for PreFlightChecksPage.xaml
    /// </summary>
    public partial class PreflightChecksPage : BasePage
    {
        #region Constructors
        public PreflightChecksPage()
        {
            // Without this call the page would show none of the content declared in its markup.
            this.InitializeComponent();
        }
        #endregion
    }
}
