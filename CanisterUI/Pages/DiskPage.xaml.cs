/*
 * Builds the disk page from its markup; this class adds nothing beyond what BasePage provides.
 */
using CanisterUI.ViewModels;
using System.Windows;

namespace CanisterUI.Pages
{
    /// <summary>
    /// Interaction logic for DiskPage.xaml
    /// </summary>
    public partial class DiskPage : BasePage
    {
        #region Constructors
        public DiskPage()
        {
            // This call must come first, because the elements declared in the markup exist only
            // after it runs.
            this.InitializeComponent();
        }
        #endregion
    }
}
