// Stand-in for the maker's Connect client, which reports transfers to the Connect cloud service.
// The service cannot be reached here: this client is never signed in and only logs.
using System.Reflection;
using log4net;

namespace FenleNex.Win.SharedDependencies.Connect;

public class ConnectController
{
    private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);
    private static readonly Lazy<ConnectController> s_instance = new(() => new ConnectController());

    public static ConnectController Instance => s_instance.Value;

    /// <summary>Never signed in: no Connect account can be reached.</summary>
    public bool IsConnected => false;

    public void AddTransfer(Guid identifier, string transferType, string source, string destination)
    {
        Logger.Info($"Connect: transfer {identifier} ({transferType}) {source} -> {destination} not reported");
    }

    public void UpdateTransfer(Guid identifier, string destinationFolder, long bytesToProcess, long bytesProcessed,
        long speed, long expectedSecondsRemaining, TransferStatus status)
    {
        Logger.Debug($"Connect: transfer {identifier} {status} ({bytesProcessed}/{bytesToProcess} bytes) not reported");
    }
}

public enum TransferStatus
{
    PENDING,
    INDEXING,
    TRANSFERRING,
    CANCELING,
    CANCELLED,
    COMPLETING,
    FAILED,
    COMPLETED,
    COMPLETED_WITH_WARNINGS,
}
