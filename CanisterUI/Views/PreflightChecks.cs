/*
 * Partial view class whose constructor just builds the elements declared in its markup.
 */
namespace CanisterUI.Views
{
    /// <summary>
    /// PreflightChecks.xaml
    /// </summary>
    public partial class PreflightChecks
    {
        public PreflightChecks()
        {
            this.InitializeComponent();
        }
    }
}
