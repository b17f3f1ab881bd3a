// Stand-in for the maker's licence server client. The server cannot be had here, so this one
// always refuses: no licence, no trial, no Pro. Activation answers no, deactivation finds nothing
// to deactivate, and licence errors are only logged.
using System.Reflection;
using FenleNex.Win.SharedDependencies.LicenseController.License.Types;
using FenleNex.Win.SharedDependencies.Utilities.Settings;
using log4net;

namespace FenleNex.Win.SharedDependencies.LicenseController.License;

public class LicenseController
{
    private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);
    private static readonly Lazy<LicenseController> s_instance = new(() => new LicenseController());

    public static LicenseController Instance => s_instance.Value;

    public LicenseInformation LicenseInformation { get; } = new();

    /// <summary>
    /// Without a licence server no other version is offered: the latest allowed version is this
    /// one, and there is no rollback version to download.
    /// </summary>
    public AllowedVersion AllowedVersion { get; } = new();

    public Task<bool> ActivateLicense(string productKey)
    {
        Logger.Info("Licence activation refused: no licence server.");
        return Task.FromResult(false);
    }

    public Task<bool> ActivateOffline(string activationFilePath)
    {
        Logger.Info("Offline licence activation refused: no licence server.");
        return Task.FromResult(false);
    }

    public Task<bool> DeactivateLicense(bool keepSettings, bool notifyServer)
    {
        Logger.Info("Licence deactivation: no licence is active.");
        return Task.FromResult(false);
    }

    /// <summary>
    /// The owner is the window a licence error dialog would belong to; here the error is logged.
    /// </summary>
    public void ShowLicenseError(object owner, object error)
    {
        Logger.Error($"Licence error: {error ?? "no licence server"}");
    }
}

public class LicenseInformation
{
    public LicenseState LicenseState => LicenseState.Deactivated;

    public bool LicenseActive => false;

    public string ProductKey => null;

    public bool Pro => false;

    public string LicenseTypeDescription => "Canister (no licence)";

    public string FirstName => string.Empty;

    public string LastName => string.Empty;

    public string Email => string.Empty;

    public DateTime? UpdatesUntil => null;

    public DateTime? ExpirationDate => null;

    public int TrialDaysLeft => 0;

    public double DaysUntilExpired => 0;
}

public class AllowedVersion
{
    public VersionInformation LatestVersion { get; } = new(ApplicationInfo.ApplicationVersion, string.Empty);

    public VersionInformation RollbackVersion { get; } = new(ApplicationInfo.ApplicationVersion, string.Empty);
}

public class VersionInformation(Version version, string downloadUrl)
{
    public Version Version { get; } = version;

    public string DownloadUrl { get; } = downloadUrl;
}
