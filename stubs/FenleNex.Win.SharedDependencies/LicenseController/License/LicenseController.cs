// Stand-in for the maker's licence server client. The server cannot be had here, so this one
// always refuses: no licence, no trial, no Pro.
using FenleNex.Win.SharedDependencies.LicenseController.License.Types;

namespace FenleNex.Win.SharedDependencies.LicenseController.License;

public class LicenseController
{
    private static readonly Lazy<LicenseController> s_instance = new(() => new LicenseController());

    public static LicenseController Instance => s_instance.Value;

    public LicenseInformation LicenseInformation { get; } = new();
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
}
