/*
 * Builds the drop zone page's layout from its markup and adds no behaviour of its own.
 */
using System.Windows;

namespace CanisterUI.Pages
{
    /// <summary>
    /// Interaction logic for DropZonePage.xaml
    /// </summary>
    public partial class DropZonePage : BasePage
    {
        public DropZonePage()
        {
            this.InitializeComponent();
        }
    }
}
