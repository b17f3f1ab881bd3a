/*
 * Tests percent encoding of paths and settings read through the SettingProvider and
 * RegistrySettings singletons. Each settings test writes registry values directly and reads them
 * back through the provider. Application data resolves under TestAppData.Root because
 * XDG_CONFIG_HOME points there.
 */
using FenleNex.Win.Canister.Utilities.ApplicationData;
using FenleNex.Win.Canister.Utilities.CanisterSettings;
using FenleNex.Win.Canister.Utilities.Encoding;
using FenleNex.Win.Canister.Utilities.Resources.Types;
using FenleNex.Win.SharedDependencies.Utilities.Settings;
using Xunit;

namespace Canister.Tests;

public class EncodingTests
{
    [Fact]
    public void LtfsEncodingReplacesIllegalCharactersAndTrailingDotAndDecodesOnlyTheCaret()
    {
        var encoded = Percent.Encode(@"\dir\x^y \f?.txt.");
        // The leading backslash is dropped; ^ becomes %5E, the space %20, ? %3F and only the
        // trailing dot %2E, while the dot in ".txt" stays.
        Assert.Equal(@"dir\x%5Ey%20\f%3F.txt%2E", encoded);
        // Decode turns %5E back into ^ and leaves every other escape as it is.
        Assert.Equal(@"dir\x^y%20\f%3F.txt%2E", Percent.Decode(encoded));
    }

    [Fact]
    public void FullEncodingRoundTrips()
    {
        var encoded = Percent.Encode("a b.c/d*e", Percent.EncodeType.FULL);
        // FULL escapes the dot, slash and asterisk as well, and its decoding restores every one of
        // them.
        Assert.Equal("a%20b%2Ec%2Fd%2Ae", encoded);
        Assert.Equal("a b.c/d*e", Percent.Decode(encoded, Percent.EncodeType.FULL));
    }
}

public class SettingProviderTests
{
    private static SettingProvider Settings => SettingProvider.Instance;

    [Fact]
    public void CatalogFolderHonoursTheOverrideOnlyWhenTheFolderExists()
    {
        var defaultFolder = Path.Combine(Settings.CanisterApplicationDataFolder, "Catalogs");
        var missing = Path.Combine(TestAppData.Root, "missing");
        RegistrySettings.Instance.SetValue("AlternativeCatalogLocation", missing);
        // A path that does not exist is ignored, and the default Catalogs folder under application
        // data is used.
        Assert.Equal(defaultFolder, Settings.CanisterCatalogsFolder);

        var existing = TestAppData.NewFolder();
        RegistrySettings.Instance.SetValue("AlternativeCatalogLocation", existing);
        Assert.Equal(existing, Settings.CanisterCatalogsFolder);
        // Cleared at the end so later tests get the default catalogs folder.
        RegistrySettings.Instance.SetValue("AlternativeCatalogLocation", "");
    }

    [Fact]
    public void TapeSettleTimeoutFallsBackTo300()
    {
        RegistrySettings.Instance.SetValue("TapeSettleTimeoutSeconds", 0);
        // A stored 0 reads as 300, while a positive value such as 45 is returned as it is.
        Assert.Equal(300, Settings.TapeSettleTimeoutSeconds);
        RegistrySettings.Instance.SetValue("TapeSettleTimeoutSeconds", 45);
        Assert.Equal(45, Settings.TapeSettleTimeoutSeconds);
    }

    [Fact]
    public void StoredMigrateModeIsDowngradedWithoutPro()
    {
        Settings.CanisterMode = CanisterMode.Migrate;
        // Without a Pro licence, Migrate reads back as Archive and is also stored as Archive.
        Assert.Equal(CanisterMode.Archive, Settings.CanisterMode);
        Assert.Equal(CanisterMode.Archive, RegistrySettings.Instance.GetValue<CanisterMode>("CanisterMode"));
    }

    [Fact]
    public void CfwCreatesItsAppDataSubfolder()
    {
        var folder = CFW.GetOrCreateAppDataSubdir("Sub");
        Assert.True(folder.Exists);
        // The subfolder lands in Root\Canister because the application data folder follows
        // XDG_CONFIG_HOME.
        Assert.Equal(Path.Combine(TestAppData.Root, "Canister", "Sub"), folder.FullName);
    }
}
