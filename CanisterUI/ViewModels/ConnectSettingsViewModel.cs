using FenleNex.Win.SharedDependencies.Connect;

namespace CanisterUI.ViewModels
{
    /// <summary>
    /// The Connect tab: whether Canister reports its transfers to a Connect account, read again
    /// each time the tab is shown.
    /// </summary>
    public class ConnectSettingsViewModel : ViewModelBase
    {
        private bool _isConnected;

        public ConnectSettingsViewModel(SettingsPaneViewModel settingsPaneViewModel)
        {
        }

        public bool IsConnected
        {
            get => _isConnected;
            private set
            {
                _isConnected = value;
                OnPropertyChanged(nameof(IsConnected));
            }
        }

        public void ConnectTabActive()
        {
            IsConnected = ConnectController.Instance.IsConnected;
            Logger.Info($"Connect tab shown; connected: {IsConnected}");
        }
    }
}
