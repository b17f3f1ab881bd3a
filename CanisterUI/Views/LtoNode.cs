/*
 * Partial view class whose constructor only loads its markup-defined components.
 */
namespace CanisterUI.Views
{
    /// <summary>
    /// LtoNode.xaml
    /// </summary>
    public partial class LtoNode
    {
        public LtoNode()
        {
            InitializeComponent();
        }
    }
}
