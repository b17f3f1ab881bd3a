// Stand-in for the maker's shared library: the operating system versions that Canister tells apart.
using System.ComponentModel;

namespace FenleNex.Win.SharedDependencies.Utilities.OperatingSystem;

public enum OSVersion
{
    [Description("Unknown")] None,
    [Description("Unsupported")] UNSUPPORTED,
    [Description("Windows 10")] Windows10,
    [Description("Windows 11")] Windows11,
}
