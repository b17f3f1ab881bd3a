/*
 * Partial view class whose constructor only builds its markup-defined elements.
 */
namespace CanisterUI.Views
{
    /// <summary>
    /// ConnectSettings.xaml
    /// </summary>
    public partial class ConnectSettings
    {
        public ConnectSettings()
        {
            InitializeComponent();
        }
    }
}
