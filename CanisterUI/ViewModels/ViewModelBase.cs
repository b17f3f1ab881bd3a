using System.ComponentModel;
using System.Linq;
using System.Windows;
using log4net;

namespace CanisterUI.ViewModels
{
    /// <summary>
    /// Base of the view models: change notification for the views and a logger named after the
    /// view model.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        protected ILog Logger { get; }

        protected ViewModelBase()
        {
            Logger = LogManager.GetLogger(GetType());
        }

        /// <summary>
        /// The window that shows the view: the program's active window (a dialog when the view is
        /// in one), else the main window. Dialogs that the view model opens belong to it.
        /// </summary>
        protected Window ContainingWindow =>
            Application.Current.Windows.OfType<Window>().FirstOrDefault(window => window.IsActive) ?? Application.Current.MainWindow;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
