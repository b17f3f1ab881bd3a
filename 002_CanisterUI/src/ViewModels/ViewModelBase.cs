using System.ComponentModel;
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

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
