/*
 * Partial view class whose constructor only builds the elements declared in its markup.
 */
namespace CanisterUI.Views
{
    /// <summary>
    /// LicenseInformationWizard.xaml
    /// </summary>
    public partial class LicenseInformationWizard
    {
        public LicenseInformationWizard()
        {
            this.InitializeComponent();
        }
    }
}
