using System.Windows.Controls;

namespace CanisterUI.Views;

/// <summary>
///     Interaction logic for ActivateLicenseWindow.xaml
/// </summary>
public partial class ActivateLicenseWindow : UserControl
{
    public ActivateLicenseWindow()
    {
        InitializeComponent();
    }
}
