/*
 * Holds the settings pane's selected tab and the three child view models for its pages. ActiveTab
 * and TabIndex read and write one field, the index being the enum cast to int, and either setter
 * acts only when the value changes.
 */
using System.Windows;

using CanisterUI.Views;

namespace CanisterUI.ViewModels
{
    public class SettingsPaneViewModel : ViewModelBase
    {
        private SettingsTab _activeTab;
        
        private readonly DialogComponent.DialogServiceComponent _dialogService;
        
        public SettingsTab ActiveTab
        {
            get => _activeTab;
            set
            {
                if (_activeTab != value)
                {
                    _activeTab = value;
                    // Notification is raised under the TabIndex name only; TabIndex reads this
                    // same field.
                    OnPropertyChanged(nameof(TabIndex));
                }
            }
        }
        
        public int TabIndex
        {
            get => (int)ActiveTab;
            set
            {
                if ((int)ActiveTab != value)
                {
                    // The cast accepts any int, so setting 1 stores (SettingsTab)1 and the
                    // TabIndex notification comes from ActiveTab's setter.
                    ActiveTab = (SettingsTab)value;
                }
            }
        }        
        
        public GeneralSettingsViewModel GeneralSettingsVM { get; private set; }
        
        public ConnectSettingsViewModel ConnectSettingsVM { get; private set; }
        
        public LicenseSettingsViewModel LicenseSettingsVM { get; private set; }
        
        public SettingsPaneViewModel(SettingsTab activeTab, DialogComponent.DialogServiceComponent dialogService)
        {
            // ActiveTab is set before the children are built, and each child receives this pane,
            // so its constructor can already read the tab.
            ActiveTab = activeTab;
            _dialogService = dialogService;
            GeneralSettingsVM = new GeneralSettingsViewModel(this);
            ConnectSettingsVM = new ConnectSettingsViewModel(this);
            LicenseSettingsVM = new LicenseSettingsViewModel(this);
        }
    }
}
