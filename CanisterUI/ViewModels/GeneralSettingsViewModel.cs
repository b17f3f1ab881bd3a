using FenleNex.Win.Canister.CanisterEngine.Entities.Filter;
using FenleNex.Win.SharedDependencies.Utilities.Settings;

namespace CanisterUI.ViewModels
{
    /// <summary>
    /// The General tab: the extensions filter, kept as the filter rules (JSON in the setting
    /// FilterRules) that TransferSettings reads for every transfer.
    /// </summary>
    public class GeneralSettingsViewModel : ViewModelBase
    {
        private const string FILTER_RULES = "FilterRules";

        public GeneralSettingsViewModel(SettingsPaneViewModel settingsPaneViewModel)
        {
        }

        /// <summary>
        /// The extensions, "; " between them. A new value keeps the rules' include or exclude
        /// (exclude when there are no rules yet).
        /// </summary>
        public string ExtensionsFilter
        {
            get => RegistrySettings.Instance.GetValue<string>(FILTER_RULES).JsonToFilterRules().ToExtensionsString();
            set
            {
                var fileFilterType = RegistrySettings.Instance.GetValue<string>(FILTER_RULES).JsonToFilterRules().ToFileFilterType();
                RegistrySettings.Instance.SetValue(FILTER_RULES, value.ToFilterRules(fileFilterType).FilterRulesToJson());
                Logger.Info($"Extensions filter set to \"{ExtensionsFilter}\" ({fileFilterType})");
                OnPropertyChanged(nameof(ExtensionsFilter));
            }
        }
    }
}
