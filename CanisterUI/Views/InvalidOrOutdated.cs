/*
 * Partial view class; its constructor only calls InitializeComponent to load the markup.
 */
namespace CanisterUI.Views
{
    /// <summary>
    /// InvalidOrOutdated.xaml
    /// </summary>
    public partial class InvalidOrOutdated
    {
        public InvalidOrOutdated()
        {
            this.InitializeComponent();
        }
    }
}
