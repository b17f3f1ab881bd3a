/*
 * Tests dependency manifest checks, firmware update decisions and hardware info files.
 * CheckEnvironmentWithJson takes the manifest JSON, the app version, an LTFS presence flag with
 * its version, a Visual C++ presence flag with the installed versions, and reports one result for
 * each. The firmware test sets the provider's private versions field by reflection instead of
 * downloading it. The hardware info test gathers error-level log events with a log4net memory
 * appender for the duration of the call.
 */
using System.Reflection;
using CanisterUI.Helpers;
using CanisterUI.Helpers.CanisterManifest;
using CanisterUI.Helpers.FirmwareUpdates;
using FenleNex.Win.Canister.CanisterEngine;
using FenleNex.Win.Canister.CanisterEngine.Enums;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Newtonsoft.Json;
using Xunit;

namespace Canister.Tests;

public class ManifestTests
{
    // LTFS 2.4.1.0 to 2.4.3.0 for Canister 3.1.*, 2.4.2.0 excluded; each LTFS names its Visual C++.
    private const string TestManifest = """
        {
          "manifest_version": 1,
          "ltfs_versions": {
            "2.4.1.0": { "url": "https://ltfs.test/2.4.1.0", "requires": { "visual_cpp": { "version": "14.20.0.0", "url": "https://vc.test/14.20" } } },
            "2.4.3.0": { "url": "https://ltfs.test/2.4.3.0", "requires": { "visual_cpp": { "version": "14.30.0.0", "url": "https://vc.test/14.30" } } }
          },
          "apps": {
            "3.1.*": { "ltfs": { "minimum_version": "2.4.1.0", "maximum_version": "2.4.3.0", "excluded_versions": [ "2.4.2.0" ] } }
          }
        }
        """;

    private static readonly Version[] CurrentVc = { new("14.30.0.0") };

    [Theory]
    [InlineData("2.4.0.0", CheckResultType.UpgradeRequired)]
    [InlineData("2.4.4.0", CheckResultType.DowngradeRequired)]
    [InlineData("2.4.2.0", CheckResultType.Blacklisted)]
    [InlineData("2.4.1.0", CheckResultType.UpdateAvailable)]
    [InlineData("2.4.3.0", CheckResultType.Ok)]
    public void LtfsVersionIsJudgedAgainstTheAppRuleAndPointsAtTheNewestSupportedLtfs(string installed, CheckResultType expected)
    {
        var report = ManifestChecker.CheckEnvironmentWithJson(TestManifest, "3.1.7.0", true, new Version(installed), true, CurrentVc);

        // Below the minimum means upgrade, above the maximum downgrade, an excluded version
        // blacklisted, a supported one below the maximum update available, and the maximum itself
        // Ok.
        Assert.Equal(expected, report.LtfsResult.Result);
        if (expected != CheckResultType.Ok)
        {
            Assert.Equal("2.4.3.0", report.LtfsResult.TargetVersion);
            Assert.Equal("https://ltfs.test/2.4.3.0", report.LtfsResult.DownloadUrl);
        }
    }

    [Fact]
    public void VisualCppIsCheckedAgainstWhatTheTargetLtfsRequires()
    {
        var present = ManifestChecker.CheckEnvironmentWithJson(TestManifest, "3.1.7.0", true, new Version("2.4.3.0"), true, new[] { new Version("10.0.40219.0"), new Version("14.36.1.0") });
        Assert.Equal(CheckResultType.Ok, present.VisualCppResult.Result);
        Assert.True(present.IsAllOk);

        var tooOld = ManifestChecker.CheckEnvironmentWithJson(TestManifest, "3.1.7.0", true, new Version("2.4.3.0"), true, new[] { new Version("14.20.0.0") });
        Assert.Equal(CheckResultType.UpgradeRequired, tooOld.VisualCppResult.Result);

        var missing = ManifestChecker.CheckEnvironmentWithJson(TestManifest, "3.1.7.0", false, null, false, Array.Empty<Version>());
        Assert.Equal(CheckResultType.Missing, missing.LtfsResult.Result);
        Assert.Equal(CheckResultType.Missing, missing.VisualCppResult.Result);
        // With nothing installed, the Visual C++ URL is taken from the target LTFS 2.4.3.0.
        Assert.Equal("https://vc.test/14.30", missing.VisualCppResult.DownloadUrl);
        Assert.False(missing.IsAllOk);
    }

    [Fact]
    public void AnAppVersionWithoutRuleOrABrokenManifestIsNotConfigured()
    {
        var noRule = ManifestChecker.CheckEnvironmentWithJson(TestManifest, "4.0.0.0", true, new Version("2.4.3.0"), true, CurrentVc);
        Assert.Equal(CheckResultType.NotConfigured, noRule.LtfsResult.Result);
        Assert.Equal(CheckResultType.NotConfigured, noRule.VisualCppResult.Result);

        var broken = ManifestChecker.CheckEnvironmentWithJson("{ not json", "3.1.7.0", true, new Version("2.4.3.0"), true, CurrentVc);
        Assert.Equal(CheckResultType.NotConfigured, broken.LtfsResult.Result);
        // JSON that can't be parsed also gives NotConfigured, with help text that starts "Manifest
        // check failed".
        Assert.StartsWith("Manifest check failed", broken.LtfsResult.HelpText);
    }

    [Fact]
    public void EmbeddedManifestCoversThisVersionOfCanister()
    {
        var assembly = typeof(ManifestProvider).Assembly;
        // The resource is read from the assembly containing ManifestProvider, and that assembly
        // also supplies the app version.
        using var stream = assembly.GetManifestResourceStream("Canister.dependencies_manifest_win.json");
        Assert.NotNull(stream);
        var json = new StreamReader(stream).ReadToEnd();

        var manifest = ManifestChecker.LoadManifestFromJson(json);
        var appVersion = assembly.GetName().Version.ToString();
        var rule = ManifestChecker.GetAppRule(manifest, appVersion);
        Assert.NotNull(rule?.Ltfs);

        // The newest LTFS is taken to be the rule's maximum version, and its entry must have a
        // download URL.
        var newest = manifest.Ltfs_Versions[rule.Ltfs.Maximum_Version];
        Assert.False(string.IsNullOrEmpty(newest.Url));
        var requiredVc = new Version(newest.Requires.Visual_Cpp.Version);
        var report = ManifestChecker.CheckEnvironmentWithJson(json, appVersion, true, new Version(rule.Ltfs.Maximum_Version), true, new[] { requiredVc });
        // The maximum LTFS, together with exactly the Visual C++ version it requires, must pass
        // every check.
        Assert.True(report.IsAllOk);
    }
}

public class FirmwareUpdatesTests
{
    /// <summary>
    /// One vendor, generation 8: latest half-height HB82, latest full-height HB83, and HB7X listed
    /// as an exception; the heights are written in different cases.
    /// </summary>
    private const string FirmwareVersions = """
        {
          "drive_vendors": [
            { "vendor_name": "IBM", "drive_variations": [
              { "drive_generation": 8, "firmware_variations": [
                { "latest_firmware_version": "HB82", "height": "half" },
                { "latest_firmware_version": "HB83", "height": "Full" } ] } ] } ],
          "firmware_exceptions": [ "HB7X" ]
        }
        """;

    [Fact]
    public void UpdateIsOfferedWhenTheFirmwareIsNotTheLatestForTheDrivesVendorGenerationAndHeight()
    {
        // GetUpdatesAsync downloads the versions file into this field.
        var provider = FirmwareUpdatesProvider.Instance;
        // The private field is the one GetUpdatesAsync fills, so nothing is downloaded.
        typeof(FirmwareUpdatesProvider).GetField("_firmwareVersions", BindingFlags.NonPublic | BindingFlags.Instance)
            .SetValue(provider, JsonConvert.DeserializeObject<FirmwareVersions>(FirmwareVersions));

        // The vendor name matches regardless of case: "ibm" finds IBM, and HB81 on a half-height
        // drive is offered HB82.
        Assert.True(provider.UpdateAvailable("ibm", 8, DriveHeightType.HALF, "HB81", out var latest));
        Assert.Equal("HB82", latest);
        // Height picks the variation: a full-height drive on HB82 is offered HB83.
        Assert.True(provider.UpdateAvailable("IBM", 8, DriveHeightType.FULL, "HB82", out latest));
        Assert.Equal("HB83", latest);

        // The version matches regardless of case, so "hb82" counts as the latest.
        Assert.False(provider.UpdateAvailable("IBM", 8, DriveHeightType.HALF, "hb82", out _));
        Assert.False(provider.UpdateAvailable("IBM", 8, DriveHeightType.HALF, "HB7X", out _));
        // An unknown height, another generation, another vendor or an empty version gives no
        // offer.
        Assert.False(provider.UpdateAvailable("IBM", 8, DriveHeightType.UKNOWN, "HB81", out _));
        Assert.False(provider.UpdateAvailable("IBM", 9, DriveHeightType.HALF, "HB81", out _));
        Assert.False(provider.UpdateAvailable("Quantum", 8, DriveHeightType.HALF, "HB81", out _));
        Assert.False(provider.UpdateAvailable("IBM", 8, DriveHeightType.HALF, "", out _));
    }
}

public class HardwareInfoTests
{
    [Fact]
    public async Task HardwareInfoFilesAreWrittenAndWhatWmiCannotGiveIsLogged()
    {
        _ = TestEngine.Instance;
        var folder = Path.Combine(TestAppData.NewFolder(), "Support");
        var repository = (Hierarchy)LogManager.GetRepository();
        // Marking the repository configured lets log events reach the appender.
        repository.Configured = true;
        var root = repository.Root;
        var appender = new MemoryAppender { Threshold = Level.Error };
        root.AddAppender(appender);
        List<string> files;
        try
        {
            files = await CanisterHardwareInfoProvider.CreateHardwareInfoFilesAsync(folder);
        }
        finally
        {
            // The appender is removed even on failure, so the shared root logger does not keep it.
            root.RemoveAppender(appender);
        }

        var errors = appender.GetEvents().Select(e => e.RenderedMessage).ToList();
        Assert.All(files, file => Assert.True(File.Exists(file)));
        var drives = CanEngineProvider.Instance.TapeDriveInfos.Count;
        // The expected text of LtoDrives.txt depends on how many drives the engine reports.
        Assert.Contains(drives == 0 ? "No LTO/Tape drives detected" : $"Total drives detected: {drives}",
            File.ReadAllText(Path.Combine(folder, "LtoDrives.txt")));
        foreach (var (file, what) in new[] { ("StorageControllers.txt", "storage controllers"), ("USBControllers.txt", "USB controllers"),
                     ("ThunderboltControllers.txt", "Thunderbolt controllers"), ("NetworkAdapters.txt", "network adapters") })
        {
            // Each of the four files is either returned or has a logged error naming what it was
            // creating.
            Assert.True(files.Contains(Path.Combine(folder, file)) || errors.Any(m => m.Contains($"creating {what} file")), file);
        }
    }
}
