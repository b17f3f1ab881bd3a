/*
 * Partial view class whose constructor just runs InitializeComponent and adds nothing.
 */
namespace CanisterUI.Views
{
    /// <summary>
    /// DiskPane.xaml
    /// </summary>
    public partial class DiskPane
    {
        public DiskPane()
        {
            InitializeComponent();
        }
    }
}
