// Stand-in for the maker's shared library: Windows toast notifications. This one only logs them.
using System.Reflection;
using FenleNex.Win.SharedDependencies.Utilities.OperatingSystem;
using log4net;

namespace FenleNex.Win.SharedDependencies.Utilities.Notification;

public static class NotificationHelper
{
    private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

    public static void SendNotification(OSVersion osVersion, string appName, string header, string text, Uri logo)
    {
        Logger.Info($"Notification ({appName}, {osVersion}): {header} - {text}");
    }
}
