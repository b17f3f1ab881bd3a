/*
 * Models one tape drive as a selectable node: it wraps an ILtoDrive and turns the drive's hardware
 * operations into async tasks whose progress can be watched through property change notifications.
 * Each operation sets its own in-progress flag, calls SetNodeStatus, runs the blocking engine call
 * on the thread pool, then clears the flag and recomputes the status. SetNodeStatus refreshes the
 * drive from the hardware layer and ranks the flags to pick a single NodeStatus. When a loaded
 * tape has no index yet, SetNodeStatus starts an index build instead of publishing a status. The
 * same change notifications drive WaitUntilSettledAsync, which waits until the flags and status
 * leave their transient values.
 */
using FenleNex.Win.Canister.CanisterEngine.Enums;
using FenleNex.Win.Canister.HardwareInterface.Entities;
using FenleNex.Win.Canister.HardwareInterface.Enums;
using FenleNex.Win.Canister.HardwareInterface.Interfaces;
using FenleNex.Win.Canister.Utilities;
using FenleNex.Win.Canister.Utilities.CanisterSettings;
using FenleNex.Win.Canister.Utilities.Indexing;
using FenleNex.Win.SharedDependencies.StorageBrowser.Indexing;
using FenleNex.Win.SharedDependencies.Utilities.Formatting;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Threading;
using System.Security.Principal;
using System.Runtime.CompilerServices;
using FenleNex.Win.Canister.Utilities.Resources.Types;
using Indexing.Entities;
using FenleNex.Win.SharedDependencies.StorageBrowser.Entities;
using FenleNex.Win.SharedDependencies.Utilities.Collection;

namespace FenleNex.Win.Canister.CanisterEngine.Entities;

public class LtoNode : Node
{
    /// <summary>
    /// Cached label. Null means it has not been computed yet, and ResetVolumeLabel sets it back to
    /// null so the next read computes it again.
    /// </summary>
    private string _volumeLabel;

    public override string VolumeLabel
    {
        get
        {
            // Reading the label of a drive that is not ready can throw. An empty label and any
            // exception both fall back to the drive serial, and that value stays cached until
            // ResetVolumeLabel clears it.
            if (_volumeLabel is null)
            {
                try
                {
                    _volumeLabel = !string.IsNullOrEmpty(DriveInfo?.VolumeLabel)
                        ? DriveInfo.VolumeLabel
                        : LtoDrive.Serial;
                }
                catch (Exception exception)
                {
                    _volumeLabel = LtoDrive.Serial;
                    Logger.Debug(exception.Message);
                }
            }
            return _volumeLabel;
        }
    }

    /// <summary>
    /// Read straight from the drive object, so it is only as current as the last UpdateDrive call
    /// on LtoDrive.
    /// </summary>
    public LtoDriveStatus LtoDriveStatus => LtoDrive.LtoDriveStatus;
    
    public ILtoDrive LtoDrive { get; }

    private NodeStatus _nodeStatus;

    public NodeStatus NodeStatus
    {
        get => _nodeStatus;
        set
        {
            // Notifies only on a real change, so repeated SetNodeStatus passes that reach the same
            // status raise no event.
            if (_nodeStatus != value)
            {
                _nodeStatus = value;
                OnPropertyChanged();
            }
        }
    }

    private bool _mountingInProgress;
    public bool MountingInProgress
    {
        get => _mountingInProgress;
        // This setter and the next four raise PropertyChanged on every assignment, even when the
        // value does not change. The setters from ArchivingInProgress onward raise it only on a
        // real change.
        private set
        {
            _mountingInProgress = value;
            OnPropertyChanged();
        }
    }

    private bool _loadingInProgress;
    public bool LoadingInProgress
    {
        get => _loadingInProgress;
        private set
        {
            _loadingInProgress = value;
            OnPropertyChanged();
        }
    }

    private bool _ejectingInProgress;
    public bool EjectingInProgress
    {
        get => _ejectingInProgress;
        private set
        {
            _ejectingInProgress = value;
            OnPropertyChanged();
        }
    }

    private bool _unmountingInProgress;
    public bool UnmountingInProgress
    {
        get => _unmountingInProgress;
        private set
        {
            _unmountingInProgress = value;
            OnPropertyChanged();
        }
    }

    private bool _repairingInProgress;
    public bool RepairingInProgress
    {
        get => _repairingInProgress;
        private set
        {
            _repairingInProgress = value;
            OnPropertyChanged();
        }
    }

    private bool _archivingInProgress;
    public bool ArchivingInProgress
    {
        get => _archivingInProgress;
        private set
        {
            if (_archivingInProgress != value)
            {
                _archivingInProgress = value;
                OnPropertyChanged();
            }
        }
    }

    private bool _retrievingInProgress;
    public bool RetrievingInProgress
    {
        get => _retrievingInProgress;
        private set
        {
            if (_retrievingInProgress != value)
            {
                _retrievingInProgress = value;
                OnPropertyChanged();
            }
        }
    }
    
    private bool _waitingForTape;
    public bool WaitingForTape
    {
        get => _waitingForTape;
        set
        {
            if (_waitingForTape != value)
            {
                _waitingForTape = value;
                OnPropertyChanged();
            }
        }
    }

    private bool _preparing;
    public bool Preparing
    {
        get => _preparing;
        set
        {
            if (_preparing != value)
            {
                _preparing = value;
                OnPropertyChanged();
            }
        }
    }

    private bool _migrating;
    public bool Migrating
    {
        get => _migrating;
        set
        {
            if (_migrating != value)
            {
                _migrating = value;
                OnPropertyChanged();
            }
        }
    }

    private NodeSelectionState _nodeSelectionState;
    public NodeSelectionState NodeSelectionState
    {
        get => _nodeSelectionState;
        set
        {
            if (_nodeSelectionState != value)
            {
                _nodeSelectionState = value;
                OnPropertyChanged();
            }
        }
    }

    public bool IsIdle => NodeStatus == NodeStatus.READY;
    
    public bool IsReadOnly => NodeStatus == NodeStatus.READONLY;
    
    /// <summary>
    /// The SOURCE check applies only outside Archive and Retrieve mode. For example, in Retrieve
    /// mode a READONLY node that is not preparing is queueable even when selected as source, while
    /// in any other mode the same node is never queueable.
    /// </summary>
    public bool IsQueueable => SettingProvider.Instance.CanisterMode switch
    {
        CanisterMode.Archive => NodeStatus.In(NodeStatus.READY, NodeStatus.ARCHIVING) && !Preparing,
        CanisterMode.Retrieve => NodeStatus.In(NodeStatus.READY, NodeStatus.READONLY, NodeStatus.RETRIEVING) && !Preparing,
        _ when NodeSelectionState == NodeSelectionState.SOURCE => false,
        _ => NodeStatus.In(NodeStatus.READY) && !Preparing
    };

    private bool _proNode;
    public bool ProNode
    {
        get => _proNode;
        set
        {
            if (_proNode != value)
            {
                _proNode = value;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// DriveInfo is created only when the drive already has a letter; otherwise it stays null and
    /// the first SetNodeStatus yields UNASSIGNED. Identifier is a new Guid for each instance.
    /// </summary>
    public LtoNode(ILtoDrive ltoDrive)
    {
        LtoDrive = ltoDrive;
        NodeType = NodeType.LTO;
        if (!string.IsNullOrEmpty(ltoDrive.AssignedDriveLetter))
            DriveInfo = new DriveInfo(ltoDrive.AssignedDriveLetter);
        SetNodeStatus();
        Identifier = Guid.NewGuid();
    }

    /// <summary>
    /// At most one of the four transfer flags ends up true, and none for any other state value.
    /// SetNodeStatus ranks these flags above every other flag.
    /// </summary>
    public void SetNodeTransferStatus(NodeTransferStatus state)
    {
        ArchivingInProgress = state == NodeTransferStatus.ARCHIVING;
        RetrievingInProgress = state == NodeTransferStatus.RETRIEVING;
        WaitingForTape = state == NodeTransferStatus.WAITING;
        Migrating = state == NodeTransferStatus.MIGRATING;
        SetNodeStatus();
    }
    
    public void SetNodeSelectionState(NodeSelectionState state)
    {
        NodeSelectionState = state;
    }

    public void SetPreparing(bool state)
    {
        Preparing = state;
    }

    /// <summary>
    /// The field is written directly rather than through a setter, so the change for VolumeLabel
    /// has to be raised explicitly.
    /// </summary>
    public void ResetVolumeLabel()
    {
        _volumeLabel = null;
        OnPropertyChanged(nameof(VolumeLabel));
    }
    
    public async Task MountAsync()
{
    Logger.Info($"Mounting: {LtoDrive.Serial}");
    MountingInProgress = true;
    SetNodeStatus();

    DriveInfo driveInfo = null;

    try
    {
        // Start mount, await drive info
        driveInfo = await Task.Run(() => CanEngineProvider.Instance.Mount(LtoDrive));

        // Mount has returned, so the status moves from ASSIGNING to LOADING while the tape load
        // event is awaited.
        MountingInProgress = false;
        LoadingInProgress = true;
        SetNodeStatus();

        // Now wait for tape load event
        await Task.Run(() => CanEngineProvider.Instance.WaitForTapeLoadEvent(driveInfo));

        LoadingInProgress = false;
    }
    catch (Exception ex)
    {
        Logger.Debug($"Error during mounting of {LtoDrive}: {ex.Message}");
    }
    finally
    {
        MountingInProgress = false;
        LoadingInProgress = false;
    }

    // If Mount threw, driveInfo is still null here, so DriveInfo and CommonPath are cleared and
    // the status becomes UNASSIGNED. If only the load wait threw, the mounted drive is kept.
    DriveInfo = driveInfo;
    CommonPath = driveInfo?.Name;
    SetNodeStatus();
}


    
    /// <summary>
    /// Errors are logged and swallowed, so a caller learns the outcome only from the status
    /// recomputed at the end.
    /// </summary>
    public async Task LoadAsync()
    {
        Logger.Info($"Loading: {LtoDrive.Serial}");
        LoadingInProgress = true;
        SetNodeStatus();
        try
        {
            await Task.Run(() => CanEngineProvider.Instance.Load(LtoDrive, DriveInfo));
        }
        catch (Exception exception)
        {
            Logger.Debug($"Error during loading of tape in {LtoDrive} at {DriveInfo?.Name.Substring(0, 1)}: {exception.Message}");
        }
        finally
        {
            LoadingInProgress = false;
        }
        SetNodeStatus();
    }

    public async Task EjectAsync()
    {
        Logger.Info($"Ejecting: {LtoDrive.Serial}");
        EjectingInProgress = true;
        SetNodeStatus();
        try
        {
            await Task.Run(() => CanEngineProvider.Instance.Eject(LtoDrive));
            // The cached index and label are dropped only when Eject returns without throwing.
            IndexRoot = null;
            ResetVolumeLabel();
        }
        catch (Exception exception)
        {
            Logger.Debug($"Error during ejecting of tape in {LtoDrive} at {DriveInfo?.Name.Substring(0, 1)}: {exception.Message}");
        }
        finally
        {
            EjectingInProgress = false;
        }
        SetNodeStatus();
    }
    
    public async Task UnmountAsync()
    {
        Logger.Info($"Unmounting: {LtoDrive.Serial}");
        UnmountingInProgress = true;
        SetNodeStatus();
        try
        {
            // Without DriveInfo there is nothing to unmount, so the engine call is skipped and
            // only the status is refreshed.
            if (DriveInfo is not null)
            {
                await Task.Run(() => CanEngineProvider.Instance.Unmount(LtoDrive));
                DriveInfo = null;
                IndexRoot = null;
                ResetVolumeLabel();
            }
        }
        catch (Exception exception)
        {
            Logger.Debug($"Error during unmounting of {LtoDrive} at {DriveInfo?.Name.Substring(0, 1)}: {exception.Message}");
        }
        finally
        {
            UnmountingInProgress = false;
        }
        SetNodeStatus();
    }
        
    public async Task RepairAsync()
    {
        Logger.Info($"$Check & repair: {LtoDrive.Serial}");
        RepairingInProgress = true;
        SetNodeStatus();
        try
        {
            await Task.Run(() => CanEngineProvider.Instance.Repair(LtoDrive));
        }
        catch (Exception exception)
        {
            Logger.Debug($"Error during repairing of {LtoDrive} at {DriveInfo?.Name.Substring(0, 1)}: {exception.Message}");
        }
        finally
        {
            RepairingInProgress = false;
        }
        SetNodeStatus();
    }

    /// <summary>
    /// Success means the first non-empty line of the format output matches the LTFS success
    /// message, ignoring case. On success the index and label are dropped so the next status pass
    /// rebuilds them. Any other output, or an exception, is logged and returns false without
    /// touching node state.
    /// </summary>
    public async Task<bool> EraseAsync(string name, string serial)
    {
        Logger.Info($"Erasing: {LtoDrive.Serial}");
        try
        {
            string logOutput = await Task.Run(() => CanEngineProvider.Instance.Format(LtoDrive, name, serial));
            
            // An empty output leaves no first line. The resulting exception is caught below and
            // reported as false.
            if (logOutput.Split(new []{'\r', '\n'}, StringSplitOptions.RemoveEmptyEntries)[0].Equals("The medium has been formatted as a LTFS medium.", StringComparison.OrdinalIgnoreCase))
            {
                IndexRoot = null;
                ResetVolumeLabel();
                SetNodeStatus();
                Logger.Info($"Finished erasing: {LtoDrive.Serial}");
                return true;
            }
            Logger.Debug($"Error during erasing of {LtoDrive}: {logOutput}");
            return false;
        }
        catch (Exception exception)
        {
            Logger.Debug($"Error during erasing of {LtoDrive}: {exception.Message}");
            return false;
        }

    }

    /// <summary>
    /// Ranks the flags in a fixed order: transfer flags first, then mounting, loading, indexing,
    /// ejecting, unmounting, repairing and migrating, and only then the drive and index state. For
    /// example, a node that is both LoadingInProgress and IndexingInProgress reports LOADING.
    /// </summary>
    private void SetNodeStatus()
    {
        // Refreshes LtoDrive first so that LtoDriveStatus, read below, reflects the hardware.
        CanEngineProvider.Instance.DeviceCommunicationApi.UpdateDrive(LtoDrive);
        
        var nodeStatus = NodeStatus.UNKNOWN;

        if (ArchivingInProgress)
        {
            nodeStatus = NodeStatus.ARCHIVING;
        }        
        else if (RetrievingInProgress)
        {
            nodeStatus = NodeStatus.RETRIEVING;
        }
        else if (WaitingForTape)
        {
            nodeStatus = NodeStatus.SPANNING_WAITING;
        }
        else if (MountingInProgress)
        {
            nodeStatus = NodeStatus.ASSIGNING;
        }
        else if (LoadingInProgress)
        {
            nodeStatus = NodeStatus.LOADING;
        }
        else if (IndexingInProgress)
        {
            nodeStatus = NodeStatus.INDEXING;
        }
        else if (EjectingInProgress)
        {
            nodeStatus = NodeStatus.EJECTING;
        }
        else if (UnmountingInProgress)
        {
            nodeStatus = NodeStatus.UNASSIGNING;
        }
        else if (RepairingInProgress)
        {
            nodeStatus = NodeStatus.REPAIRING;
        }
        else if (Migrating)
        {
            nodeStatus = NodeStatus.MIGRATING;
        }
        else if (DriveInfo is null)
        {
            nodeStatus = NodeStatus.UNASSIGNED;
        }
        else if (!DriveInfo.IsReady)
        {
            // The drive has a letter but its file system is not ready, so the drive status gives
            // the reason. A drive whose status matches none of these reasons is shown as ASSIGNED.
            if (LtoDriveStatus.In(LtoDriveStatus.LTFS_UNFORMATTED))
            {
                nodeStatus = NodeStatus.UNFORMATTED;
            }
            else if (LtoDriveStatus.In(LtoDriveStatus.NO_LTFS_MEDIA))
            {
                nodeStatus = NodeStatus.NO_LTFS_MEDIA;
            }
            else if (LtoDriveStatus.In(LtoDriveStatus.LTFS_INCONSISTENT))
            {
                nodeStatus = NodeStatus.INCONSISTENT;
            }
            else
            {
                nodeStatus = NodeStatus.ASSIGNED;
            }
        }
        else if (IndexRoot is not null)
        {
            // Rebuilds the drive's Lto descriptor from the current label on every pass that
            // reaches a ready, indexed tape.
            LtoDrive.Lto = new Lto(string.Empty, VolumeLabel, DriveInfo);
            if (LtoDriveStatus.In(LtoDriveStatus.LTFS_READ_ONLY, LtoDriveStatus.LTFS_WRITE_PROTECTED))
            {
                nodeStatus = NodeStatus.READONLY;
            }
            else
            {
                nodeStatus = NodeStatus.READY;
            }
        }
        else
        {
            nodeStatus = NodeStatus.LOADED;
        }
        
        // LOADED is never published. CreateIndexRootAsync sets IndexingInProgress and calls back
        // into this method, which then publishes INDEXING instead.
        if (nodeStatus == NodeStatus.LOADED)
        {
            _ = CreateIndexRootAsync();
        }
        else
        {
            NodeStatus = nodeStatus;
        }
    }

    public void UnselectIndexRoot()
    {
        if (IndexRoot is not null)
        {
            IndexRoot.DeselectAllChildren();
            IndexRoot.SelectionState = SelectionState.NOT_SELECTED;
        }
    }

    public void CancelIndexing()
    {
        if (IndexingInProgress)
        {
            // Only signals the token. IndexTape has to observe it, and CreateIndexRootAsync then
            // leaves IndexRoot unset.
            _ctsIndexBuilding?.Cancel();
        }
    }
    
    /// <summary>
    /// Creates a new token source for each build, so CancelIndexing affects only the build in
    /// progress.
    /// </summary>
    public async Task CreateIndexRootAsync()
    {
        IndexingInProgress = true;
        _ctsIndexBuilding = new CancellationTokenSource();
        TapeIndex tapeIndex = null;
        SetNodeStatus();
        try
        {
            await Task.Run
            (
                () =>
                {
                    tapeIndex = IndexUtility.CreateTapeIndex(DriveInfo);
                    // Runs before the JSON folder is set and PersistToJson is called, so the
                    // catalog handling for this label finishes before anything is written to its
                    // Current folder.
                    IndexUtility.MoveCatalogIfAlreadyExists(VolumeLabel);
                    // Counter updates are raised during indexing on the worker thread and copied
                    // into ItemCounter.
                    tapeIndex.ItemCounterUpdated += TapeIndex_ItemCounterUpdated;
                    tapeIndex.JsonFolderPath = Path.Combine(SettingProvider.Instance.CanisterCatalogsFolder, VolumeLabel!, "Current");
                    tapeIndex.PersistToJson();
                    IndexUtility.IndexTape(tapeIndex, _ctsIndexBuilding.Token);
                }
            );
        }
        finally
        {
            // Cleared even when indexing throws. The exception then propagates, and the status
            // refresh at the end is skipped.
            IndexingInProgress = false;
        }
        // A cancelled build leaves IndexRoot unchanged and skips the tape info log.
        if (!_ctsIndexBuilding.IsCancellationRequested)
        {
            IndexRoot = tapeIndex;
            LogTapeInfo();
        }
        SetNodeStatus();
    }

    internal void UpdateNodeFromHardwareLayer()
    {
        CanEngineProvider.Instance.DeviceCommunicationApi.UpdateDrive(LtoDrive);
    }

    /// <summary>
    /// Waits on the clone event on a thread pool thread so the caller is not blocked. It then
    /// disposes the event and clears the reference before clearing the destination and the
    /// selection.
    /// </summary>
    public async Task Reset()
    {
        if (IndexClonedEvent is not null)
        {
            using (IndexClonedEvent)
            {
                await Task.Run(() => IndexClonedEvent.WaitOne());
                IndexClonedEvent = null;
            }
        }
        DestinationPath = string.Empty;
        UnselectIndexRoot();
    }
    
    private void LogTapeInfo()
    {
        try
        {
            // Size and emptiness are read only from a ready drive. Any failure is logged as an
            // error instead of being thrown, because this runs at the end of an index build.
            if (DriveInfo?.IsReady == true)
            {
                Logger.Debug($"Name: {VolumeLabel}");
                Logger.Debug($"Size: {DriveInfo.TotalSize.FormatAsExplorerFileSize()} ({DriveInfo.TotalSize} bytes), {DriveInfo.AvailableFreeSpace.FormatAsExplorerFileSize()} free ({DriveInfo.AvailableFreeSpace} bytes)");
                // Any() stops at the first entry, so the emptiness check does not enumerate the
                // whole root.
                var empty = !DriveInfo.RootDirectory.EnumerateFileSystemInfos().Any();
                Logger.Debug($"Empty: {empty}");
            }
        }
        catch (Exception exception)
        {
            Logger.Error($"Error getting tape info (name, size, empty): {exception.Message}");
        }
    }

    private void TapeIndex_ItemCounterUpdated(object sender, int e) => ItemCounter = e;

    /// <summary>
    /// Status values indicating that an operation is still running on the tape.
    /// </summary>
    private static readonly NodeStatus[] TransientStatuses =
    {
        NodeStatus.UNKNOWN,
        NodeStatus.ASSIGNING,
        NodeStatus.LOADING,
        NodeStatus.LOADED,
        NodeStatus.INDEXING,
        NodeStatus.EJECTING,
        NodeStatus.UNASSIGNING,
        NodeStatus.REPAIRING,
    };

    /// <summary>
    /// A node is settled when no index build is running, it is not preparing, and its status is
    /// outside TransientStatuses. For example, SPANNING_WAITING, ARCHIVING, READY and UNFORMATTED
    /// all count as settled.
    /// </summary>
    public bool IsSettled
        => !IndexingInProgress && !Preparing && !TransientStatuses.Contains(NodeStatus);

    /// <summary>
    /// Awaits until this tape has stopped processing — no transient operation is
    /// running and no index build is pending — or until the timeout elapses or
    /// cancellation is requested.
    /// </summary>
    public async Task WaitUntilSettledAsync(TimeSpan timeout, CancellationToken ct)
    {
        if (IsSettled)
            return;

        var label = !string.IsNullOrEmpty(VolumeLabel) ? VolumeLabel : LtoDrive.Serial;
        Logger.Info($"Waiting for tape '{label}' to settle (current status: {NodeStatus}, timeout: {timeout.TotalSeconds}s)");

        var stopwatch = Stopwatch.StartNew();
        // RunContinuationsAsynchronously keeps the code after the await from running inline on
        // whichever thread raises PropertyChanged and completes the source.
        var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        // The timeout and the caller's cancellation share one token, and either one cancels tcs.
        // The await then throws a TaskCanceledException and the settled log line is skipped. For
        // example, with a 30 s timeout and no qualifying change, it throws after about 30 s.
        linkedCts.CancelAfter(timeout);

        // The handler ignores which property changed and simply checks IsSettled again.
        // TrySetResult makes repeated hits harmless.
        System.ComponentModel.PropertyChangedEventHandler handler = (_, _) =>
        {
            if (IsSettled)
            {
                tcs.TrySetResult(true);
            }
        };

        PropertyChanged += handler;
        try
        {
            // Re-check after subscribing to catch a transition that happened since
            // the IsSettled check at the top of this method.
            if (IsSettled)
            {
                tcs.TrySetResult(true);
            }

            using (linkedCts.Token.Register(() => tcs.TrySetCanceled(linkedCts.Token)))
            {
                await tcs.Task.ConfigureAwait(false);
            }

            Logger.Info($"Tape '{label}' settled after {stopwatch.Elapsed.TotalSeconds:F1}s (final status: {NodeStatus})");
        }
        finally
        {
            // Unsubscribing in finally removes the handler and the state it captured after
            // success, timeout or cancellation alike.
            PropertyChanged -= handler;
        }
    }
}
