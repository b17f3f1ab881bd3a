/*
 * Partial view class; its constructor only calls InitializeComponent and adds nothing.
 */
namespace CanisterUI.Views
{
    /// <summary>
    /// PaidUpdate.xaml
    /// </summary>
    public partial class PaidUpdate
    {
        public PaidUpdate()
        {
            this.InitializeComponent();
        }
    }
}
