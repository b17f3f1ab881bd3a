// Stand-in for the maker's text box control; a WPF TextBox.
using System.Windows.Controls;

namespace FenleNex.Win.SharedDependencies.UIComponents;

public class TSFTextBox : TextBox
{
}
