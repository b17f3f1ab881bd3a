// Stand-in for the maker's update service, a server that cannot be had here: it finds no update.
using System.Reflection;
using log4net;

namespace FenleNex.Win.SharedDependencies.UpdateController;

public class UpdateController
{
    private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);
    private static readonly Lazy<UpdateController> s_instance = new(() => new UpdateController());

    public static UpdateController Instance => s_instance.Value;

    public bool CheckForUpdates()
    {
        Logger.Info("Update check: no update service, no update.");
        return false;
    }
}
