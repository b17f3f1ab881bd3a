/*
 * Partial view class whose constructor only calls InitializeComponent to build its elements.
 */
namespace CanisterUI.Views
{
    /// <summary>
    /// RequestTrial.xaml
    /// </summary>
    public partial class RequestTrial
    {
        public RequestTrial()
        {
            this.InitializeComponent();
        }
    }
}
