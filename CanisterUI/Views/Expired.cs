/*
 * Partial view class; its constructor only loads the markup-defined components.
 */
namespace CanisterUI.Views
{
    /// <summary>
    /// Expired.xaml
    /// </summary>
    public partial class Expired
    {
        public Expired()
        {
            this.InitializeComponent();
        }
    }
}
