using System.Windows.Controls;

namespace CanisterUI.Views
{
    /// <summary>
    /// Interaction logic for TransferPane.xaml
    /// </summary>
    public partial class TransferPane : UserControl
    {
        public TransferPane()
        {
            InitializeComponent();
        }
    }
}
