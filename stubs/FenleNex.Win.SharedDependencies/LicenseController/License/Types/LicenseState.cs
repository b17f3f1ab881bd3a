// Stand-in for the maker's shared library: licence states, every name that Canister uses.
namespace FenleNex.Win.SharedDependencies.LicenseController.License.Types;

public enum LicenseState
{
    Deactivated,
    Activated,
    Expired,
    LicenseExpired,
    Product_Expired,
    Product_Pro,
    TRIAL,
    TopTrial,
    Trial,
    Trial_Expired_No_License,
    Trial_Valid_No_License,
    DEMO,
}
