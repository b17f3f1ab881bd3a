// Stand-in for the maker's dialog service: shows a view, with its view model as DataContext, in
// a modal window of its own and hands the view model's result to the caller when it closes.
using System.Windows;
using System.Windows.Media.Imaging;

namespace DialogComponent;

public class DialogServiceComponent
{
    /// <summary>
    /// The window that hosts the view being shown; view models close it through this.
    /// </summary>
    public object Dialog { get; private set; }

    /// <summary>
    /// The result that the view model leaves before closing the window.
    /// </summary>
    public object DialogCallbackResult { get; set; }

    public void ShowDialog(FrameworkElement view, Action<object> onClose, string title, BitmapImage icon, Window owner)
    {
        var window = new Window
        {
            Content = view,
            Title = title,
            Icon = icon,
            Owner = owner,
            SizeToContent = SizeToContent.WidthAndHeight,
            ResizeMode = ResizeMode.NoResize,
            WindowStartupLocation = owner == null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner,
        };
        Dialog = window;
        window.ShowDialog();
        onClose?.Invoke(DialogCallbackResult);
    }
}
