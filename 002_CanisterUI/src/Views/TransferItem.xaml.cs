using System.Windows.Controls;

namespace CanisterUI.Views
{
    /// <summary>
    /// Interaction logic for TransferItem.xaml
    /// </summary>
    public partial class TransferItem : UserControl
    {
        public TransferItem()
        {
            InitializeComponent();
        }
    }
}
