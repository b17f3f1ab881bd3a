using System.Windows.Controls;

namespace CanisterUI.Views;

/// <summary>
///     Interaction logic for ActivateLicense.xaml
/// </summary>
public partial class ActivateLicense : UserControl
{
    public ActivateLicense()
    {
        InitializeComponent();
    }
}
