using System.Windows.Controls;

namespace CanisterUI.Pages
{
    /// <summary>
    /// Base of the pages that the main window shows; NavigationProvider sets which page it is.
    /// </summary>
    public class BasePage : Page
    {
        public ApplicationPage PageType { get; set; }
    }
}
