/*
 * Partial view class; the constructor only calls InitializeComponent to build its elements.
 */
namespace CanisterUI.Views
{
    /// <summary>
    /// DiskNode.xaml
    /// </summary>
    public partial class DiskNode
    {
        public DiskNode()
        {
            InitializeComponent();
        }
    }
}
