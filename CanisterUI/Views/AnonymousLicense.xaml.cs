using System.Windows.Controls;

namespace CanisterUI.Views;

/// <summary>
///     Interaction logic for AnonymousLicense.xaml
/// </summary>
public partial class AnonymousLicense : UserControl
{
    public AnonymousLicense()
    {
		InitializeComponent();
    }
}
