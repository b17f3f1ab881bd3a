using CanisterUI.ViewModels;
using FenleNex.Win.Canister.CanisterEngine.Entities;
using FenleNex.Win.Canister.CanisterEngine.Entities.Filter;
using FenleNex.Win.Canister.CanisterEngine.Enums;
using FenleNex.Win.SharedDependencies.Utilities.Settings;
using Xunit;

namespace Canister.Tests;

// The settings views, the activation dialog and the deactivation confirmation are WPF; their view
// models' commands open or close windows, so only what the panes show and keep is tested here.
public class SettingsUiTests
{
    private static SettingsPaneViewModel Pane() => new(SettingsTab.General, null);

    [Fact]
    public void ExtensionsFilterIsCleanedAndKeptWhereTransfersReadTheirFilterRules()
    {
        try
        {
            // What the General tab's text box does with each key, then Enter.
            var typed = "JPG png;;.tmp".ValidateExtensionsString();
            Assert.Equal(".JPG; .png; .tmp", typed);
            var general = Pane().GeneralSettingsVM;
            general.ExtensionsFilter = typed;

            // Escape restores what was kept; transfers leave those extensions out, retrieves apply no filter.
            Assert.Equal(".jpg; .png; .tmp", Pane().GeneralSettingsVM.ExtensionsFilter);
            var rules = new TransferSettings(TransferType.ARCHIVE).FilterRules;
            Assert.Equal(FileFilterType.EXCLUDE, rules.ToFileFilterType());
            Assert.Equal(new[] { ".jpg", ".png", ".tmp" }, rules.ToExtensionsArray());
            Assert.Empty(new TransferSettings(TransferType.RETRIEVE).FilterRules);

            // A filter of included extensions stays one when its extensions change.
            RegistrySettings.Instance.SetValue("FilterRules", ".mov".ToFilterRules(FileFilterType.INCLUDE).FilterRulesToJson());
            general.ExtensionsFilter = ".mxf";
            rules = new TransferSettings(TransferType.ARCHIVE).FilterRules;
            Assert.Equal(FileFilterType.INCLUDE, rules.ToFileFilterType());
            Assert.Equal(".mxf", rules.ToExtensionsString());
        }
        finally
        {
            RegistrySettings.Instance.SetValue<string>("FilterRules", null);
        }
    }

    [Fact]
    public void LicenseTabShowsNoLicenceTrialOrExpiryWhileTheLicenceServerRefuses()
    {
        var license = Pane().LicenseSettingsVM;

        Assert.False(license.IsLicensedOrExpired);
        Assert.False(license.IsTrial);
        Assert.False(license.IsPro);
        Assert.False(license.HasExpirationDate);
        Assert.False(license.HasUpdatesUntil);
        Assert.Equal(string.Empty, license.ExpirationDateText);
        Assert.Equal(string.Empty, license.UpdatesUntil);
        Assert.Equal("Canister", license.LicenseTypeDescription);
    }
}
