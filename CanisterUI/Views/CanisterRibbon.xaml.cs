using System.Windows.Controls;

namespace CanisterUI.Views;

/// <summary>
///     Interaction logic for CanisterRibbon.xaml
/// </summary>
public partial class CanisterRibbon : Button
{
	public CanisterRibbon()
	{
		InitializeComponent();
	}
}
