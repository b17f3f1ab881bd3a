/*
 * Modal message box with an OK button and two clickable text blocks. Each text block opens a fixed
 * download link in the default browser. The links are stored by ShowDialog just before the box
 * opens.
 */
namespace CanisterUI.Views
{
    /// <summary>
    /// LtfsMessageBox.xaml
    /// </summary>
    public partial class LtfsMessageBox
    {
        private string _visualC;
        private string _ibmLtfs;

        public LtfsMessageBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hides rather than overrides the base method, so the links are set only when called
        /// through an LtfsMessageBox reference.
        /// </summary>
        public new void ShowDialog()
        {
            // HARDCODED //
            _visualC = @"https://downloads.example/external/canister/visualc++";
            _ibmLtfs = @"https://downloads.example/external/canister/ltfs/ibm/windows";
            base.ShowDialog();
        }

        // Buttons

        private void OkButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Setting DialogResult on a modal window closes it and returns true.
            this.DialogResult = true;
        }

        // URLs

        private void VisualCTextBlock_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Opens whichever link ShowDialog stored in the field.
            FenleNex.Win.SharedDependencies.Utilities.Browser.BrowserHelper.OpenInDefaultBrowser(_visualC);
        }

        private void LtfsTextBlock_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            FenleNex.Win.SharedDependencies.Utilities.Browser.BrowserHelper.OpenInDefaultBrowser(_ibmLtfs);
        }
    }
}
