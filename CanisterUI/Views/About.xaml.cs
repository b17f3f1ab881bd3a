using System.Windows.Controls;

namespace CanisterUI.Views;

/// <summary>
///     Interaction logic for About.xaml
/// </summary>
public partial class About : UserControl
{
    public About()
    {
        InitializeComponent();
    }
}
