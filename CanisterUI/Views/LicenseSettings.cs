/*
 * Partial view class; the constructor only runs InitializeComponent and sets nothing else.
 */
namespace CanisterUI.Views
{
    /// <summary>
    /// LicenceSettings.xaml
    /// </summary>
    public partial class LicenseSettings
    {
        public LicenseSettings()
        {
            InitializeComponent();
        }
    }
}
