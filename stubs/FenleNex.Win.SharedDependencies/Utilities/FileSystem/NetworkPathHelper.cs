// Stand-in for the maker's shared library: mapping network shares to drive letters. Mapping needs
// a Windows network; this stand-in only logs and maps nothing.
using System.Reflection;
using log4net;

namespace FenleNex.Win.SharedDependencies.Utilities.FileSystem;

public static class NetworkPathHelper
{
    private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

    /// <summary>Gives no letter: with nothing to map to, a network path cannot be mapped.</summary>
    public static string GetFirstFreeDriveLetter()
    {
        Logger.Info("Network drive mapping is not available: no free drive letter handed out");
        return string.Empty;
    }

    public static void MapNetworkDrive(string driveLetter, string uncRoot)
    {
        Logger.Info($"Network drive mapping is not available: '{uncRoot}' not mapped to {driveLetter}");
    }

    public static void DisconnectNetworkDrive(string driveRoot, bool force)
    {
        Logger.Info($"Network drive mapping is not available: nothing to disconnect at {driveRoot} (force: {force})");
    }
}
