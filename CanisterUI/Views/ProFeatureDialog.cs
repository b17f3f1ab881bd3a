/*
 * Partial view class; the constructor only runs InitializeComponent to load its markup.
 */
namespace CanisterUI.Views
{
    /// <summary>
    /// ProFeatureDialog.xaml
    /// </summary>
    public partial class ProFeatureDialog
    {
        public ProFeatureDialog()
        {
            this.InitializeComponent();
        }
    }
}
