/*
 * Constructs the licence upgrade page by loading its markup layout; this file adds no state,
 * events or overrides.
 */
using CanisterUI.ViewModels;
using System.Windows;

namespace CanisterUI.Pages
{
    /// <summary>
    /// Interaction logic for UpgradeLicensePage.xaml
    /// </summary>
    public partial class UpgradeLicensePage : BasePage
    {
        #region Constructors
        public UpgradeLicensePage()
        {
            // Each new instance loads its own copy of the layout.
            this.InitializeComponent();
        }
        #endregion
    }
}
