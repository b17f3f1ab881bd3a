// Stand-in for the maker's dialog service: shows a view, with its view model as DataContext, in
// a modal window of its own and hands the view model's result to the caller when it closes.
using System.Windows;
using System.Windows.Media.Imaging;

namespace DialogComponent;

public class DialogServiceComponent
{
    private readonly Dictionary<Type, Type> _viewModelTypes = new();

    /// <summary>
    /// The window that hosts the view being shown; view models close it through this.
    /// </summary>
    public object Dialog { get; private set; }

    /// <summary>
    /// The result that the view model leaves before closing the window.
    /// </summary>
    public object DialogCallbackResult { get; set; }

    /// <summary>
    /// Pairs a view with its view model, so that ShowDialog can make both from either type.
    /// </summary>
    public void RegisterDialog<TView, TViewModel>()
    {
        _viewModelTypes[typeof(TView)] = typeof(TViewModel);
    }

    /// <summary>
    /// Shows a registered view (<typeparamref name="T"/> is the view or its view model) with a new
    /// view model as its DataContext; a view model that takes this service gets it.
    /// </summary>
    public void ShowDialog<T>(Action<object> onClose, string title = null, BitmapImage icon = null, Window owner = null)
    {
        var viewType = _viewModelTypes.ContainsKey(typeof(T)) ? typeof(T) : _viewModelTypes.First(pair => pair.Value == typeof(T)).Key;
        var viewModelType = _viewModelTypes[viewType];
        var view = (FrameworkElement)Activator.CreateInstance(viewType);
        view.DataContext = viewModelType.GetConstructor([typeof(DialogServiceComponent)]) != null
            ? Activator.CreateInstance(viewModelType, this)
            : Activator.CreateInstance(viewModelType);
        ShowDialog(view, onClose, title, icon, owner);
    }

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
