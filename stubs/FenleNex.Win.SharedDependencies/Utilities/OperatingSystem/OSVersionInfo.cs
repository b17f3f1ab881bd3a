// Stand-in for the maker's shared library: detects the operating system version.
namespace FenleNex.Win.SharedDependencies.Utilities.OperatingSystem;

public static class OSVersionInfo
{
    public static OSVersion GetOSVersion()
    {
        if (!System.OperatingSystem.IsWindows()) return OSVersion.UNSUPPORTED;
        var version = Environment.OSVersion.Version;
        if (version.Major < 10) return OSVersion.UNSUPPORTED;
        return version.Build >= 22000 ? OSVersion.Windows11 : OSVersion.Windows10;
    }

    public static int GetOSVersionBuild() => Environment.OSVersion.Version.Build;
}
