/*
 * Holds the engine's single shared state: one LtoNode per LTO drive that the hardware layer
 * reports, one TapeDriveInfo per Plug and Play device, the chosen source and destinations, and the
 * transfer queue. The first read of Instance creates the object and subscribes to the hardware
 * collections, so nodes are added and removed as drives come and go. CreateTransfers turns the
 * selection into one Transfer per destination, clears the selection and starts what can run. Each
 * transfer's execution events then move EngineStatus between BUSY and IDLE and start the queue
 * again. Tape operations such as mount, load, eject, unmount, repair and format are passed to the
 * hardware layer.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using FenleNex.Win.Canister.CanisterEngine.Entities;
using FenleNex.Win.Canister.CanisterEngine.Enums;
using FenleNex.Win.Canister.CanisterEngine.Interfaces;
using FenleNex.Win.Canister.HardwareInterface;
using FenleNex.Win.Canister.HardwareInterface.Enums;
using FenleNex.Win.Canister.HardwareInterface.Interfaces;
using FenleNex.Win.SharedDependencies.Connect;
using FenleNex.Win.SharedDependencies.Utilities.Collection;
using FenleNex.Win.SharedDependencies.Utilities.Enums;
using FenleNex.Win.SharedDependencies.Utilities.ExtendedClasses;
using log4net;

namespace FenleNex.Win.Canister.CanisterEngine;

/// <summary>
/// The engine: keeps one <see cref="LtoNode"/> per LTO drive of the hardware layer, the tape drives found
/// by Plug and Play, the selected source and destinations, and the queue of transfers built from them.
/// </summary>
public class CanEngineProvider : ICanEngineProvider
{
    private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

    // How long WaitForTapeLoadEvent waits for LTFS to finish loading a tape, and how often it looks.
    private static readonly TimeSpan TapeLoadTimeout = TimeSpan.FromMinutes(5);
    private static readonly TimeSpan TapeLoadPollInterval = TimeSpan.FromSeconds(2);

    /// <summary>
    /// Created on the first read of Instance and kept for the rest of the process.
    /// </summary>
    private static CanEngineProvider s_instance;

    /// <summary>
    /// Held while the queue is scanned and transfers are started, so calls from several transfers'
    /// events run that scan one at a time.
    /// </summary>
    private readonly object _transferStartLock = new();
    /// <summary>
    /// The selection: set through SetSource and SetDestinationNodes, then used and cleared by
    /// CreateTransfers or cleared when the status becomes CPC.
    /// </summary>
    private INode _source;
    private List<INode> _destinations = new();
    private EngineStatus _engineStatus;

    public static CanEngineProvider Instance
    {
        get
        {
            if (s_instance == null)
            {
                // The instance is set before the drives are read: each new LtoNode asks Instance for
                // the hardware layer.
                s_instance = new CanEngineProvider();
                s_instance.ConnectHardware();
            }

            return s_instance;
        }
    }

    private CanEngineProvider()
    {
        DeviceCommunicationApi = DeviceCommunicationProvider.Instance;
        LtoNodes = new AsyncObservableCollection<LtoNode>();
        Transfers = new AsyncObservableCollection<ITransfer>();
        TapeDriveInfos = new AsyncObservableCollection<TapeDriveInfo>();
    }

    public IDeviceCommunicationProvider DeviceCommunicationApi { get; }

    public AsyncObservableCollection<LtoNode> LtoNodes { get; }

    public AsyncObservableCollection<ITransfer> Transfers { get; }

    public AsyncObservableCollection<TapeDriveInfo> TapeDriveInfos { get; }

    public EngineStatus EngineStatus
    {
        get => _engineStatus;
        set
        {
            // Setting the same value again does nothing: no log entry, no reset of the selection
            // and no events.
            if (_engineStatus == value)
            {
                return;
            }

            _engineStatus = value;
            Logger.Debug($"Engine status: {value.GetEnumDescription()}");
            if (value == EngineStatus.CPC)
            {
                // Preflight checks start over: nothing stays selected.
                _source = null;
                _destinations = new List<INode>();
                // EngineReset is raised after the selection is cleared but before PropertyChanged
                // and EngineStateChanged, so its handlers already see an empty selection.
                EngineReset?.Invoke(this, EventArgs.Empty);
            }

            OnPropertyChanged();
            EngineStateChanged?.Invoke(this, value);
        }
    }

    public event EventHandler EngineReset;
    public event EventHandler ResetSourceAndDestinations;
    public event EventHandler<EngineStatus> EngineStateChanged;
    public event PropertyChangedEventHandler PropertyChanged;

    private void ConnectHardware()
    {
        // Handlers are attached before the drives already listed are added, so drives that
        // GetLtoDrives reports below reach AddLtoNode through the change event.
        DeviceCommunicationApi.PnPWrappers.CollectionChanged += PnPWrappers_CollectionChanged;
        DeviceCommunicationApi.LtoDrives.CollectionChanged += LtoDrives_CollectionChanged;
        foreach (var ltoDrive in DeviceCommunicationApi.LtoDrives.ToList())
        {
            AddLtoNode(ltoDrive);
        }

        DeviceCommunicationApi.GetPnPWrappers();
        DeviceCommunicationApi.StartLtoDriveWatcher();
        // Fills LtoDrives; the handler above adds a node per drive.
        DeviceCommunicationApi.GetLtoDrives();
    }

    private void PnPWrappers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // An Add event appends one TapeDriveInfo per new wrapper. Any other action, such as
        // remove, replace or reset, rebuilds the whole list from a snapshot of PnPWrappers instead
        // of matching old items.
        if (e.Action == NotifyCollectionChangedAction.Add)
        {
            foreach (IPnPWrapper pnpWrapper in e.NewItems)
            {
                TapeDriveInfos.Add(new TapeDriveInfo(pnpWrapper));
            }
        }
        else
        {
            TapeDriveInfos.Clear();
            foreach (var pnpWrapper in DeviceCommunicationApi.PnPWrappers.ToList())
            {
                TapeDriveInfos.Add(new TapeDriveInfo(pnpWrapper));
            }
        }
    }

    private void LtoDrives_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // A Reset event carries no items, so the nodes are matched against a snapshot of the
        // drives. For example, with nodes for drives A and B and drives now B and C, A's node is
        // removed, C gets a node, and B's node is kept.
        if (e.Action == NotifyCollectionChangedAction.Reset)
        {
            var drives = DeviceCommunicationApi.LtoDrives.ToList();
            RemoveLtoNodes(LtoNodes.Where(node => !drives.Contains(node.LtoDrive)).ToList());
            foreach (var ltoDrive in drives.Where(drive => LtoNodes.All(node => !node.LtoDrive.Equals(drive))))
            {
                AddLtoNode(ltoDrive);
            }

            return;
        }

        // Otherwise old and new items are handled in turn, so a Replace removes the old drive's
        // node and adds one for the new drive. NewItems is null for a Remove, hence the empty
        // fallback.
        if (e.OldItems != null)
        {
            RemoveLtoNodes(LtoNodes.Where(node => e.OldItems.Contains(node.LtoDrive)).ToList());
        }

        foreach (ILtoDrive ltoDrive in e.NewItems ?? Array.Empty<ILtoDrive>())
        {
            AddLtoNode(ltoDrive);
        }
    }

    private void RemoveLtoNodes(List<LtoNode> ltoNodes)
    {
        // The list is a copy made by the caller, because removing from LtoNodes while enumerating
        // it would throw. Each node's indexing is canceled before the node leaves LtoNodes.
        foreach (var ltoNode in ltoNodes)
        {
            Logger.Info($"LTO drive removed: {ltoNode.LtoDrive}");
            ltoNode.CancelIndexing();
            LtoNodes.Remove(ltoNode);
        }
    }

    /// <summary>Adds a node for the drive, unless the drive is gone when its node has read it; mounts a drive without a letter.</summary>
    private void AddLtoNode(ILtoDrive ltoDrive)
    {
        // The node is built before the check. Building it reads the drive, and the drive may have
        // been removed in the meantime, in which case the new node is dropped unused.
        var ltoNode = new LtoNode(ltoDrive);
        if (!DeviceCommunicationApi.LtoDrives.Contains(ltoDrive))
        {
            return;
        }

        Logger.Info($"LTO drive added: {ltoDrive}");
        LtoNodes.Add(ltoNode);
        if (string.IsNullOrEmpty(ltoDrive.AssignedDriveLetter))
        {
            // Not awaited, so adding the node returns without waiting for the mount.
            _ = ltoNode.MountAsync();
        }
    }

    public DriveInfo Mount(ILtoDrive ltoDrive)
    {
        return DeviceCommunicationApi.CreateDriveInfo(ltoDrive);
    }

    /// <summary>
    /// Blocks until LTFS has loaded the tape at the drive letter: until the drive is ready, until its drive
    /// reports that no tape is being loaded (no tape, or one LTFS cannot use), or for <see cref="TapeLoadTimeout"/> at most.
    /// </summary>
    public void WaitForTapeLoadEvent(DriveInfo driveInfo)
    {
        if (driveInfo == null)
        {
            return;
        }

        // The drive letter is the first character of the root name: "E:\" gives "E", which is
        // matched without regard to case.
        var driveLetter = driveInfo.Name.Substring(0, 1);
        var deadline = DateTime.UtcNow + TapeLoadTimeout;
        // Each pass sleeps first and then asks for the drives again. With a 5-minute timeout and a
        // 2-second interval that is about 150 passes. If no drive has the letter, the wait goes on
        // until the drive is ready or time runs out.
        while (!driveInfo.IsReady && DateTime.UtcNow < deadline)
        {
            Thread.Sleep(TapeLoadPollInterval);
            var ltoDrive = DeviceCommunicationApi.GetLtoDrives().ToList().FirstOrDefault(drive =>
                string.Equals(drive.AssignedDriveLetter, driveLetter, StringComparison.OrdinalIgnoreCase));
            if (ltoDrive != null && ltoDrive.LtoDriveStatus.In(LtoDriveStatus.NO_MEDIA, LtoDriveStatus.NO_LTFS_MEDIA,
                    LtoDriveStatus.LTFS_UNFORMATTED, LtoDriveStatus.LTFS_INCONSISTENT))
            {
                Logger.Debug($"No tape load at {driveLetter}: {ltoDrive.LtoDriveStatus.GetEnumDescription()}");
                return;
            }
        }
    }

    public void Load(ILtoDrive ltoDrive, DriveInfo driveInfo)
    {
        DeviceCommunicationApi.LoadTape(ltoDrive, driveInfo);
    }

    public void Eject(ILtoDrive ltoDrive)
    {
        Logger.Debug($"Eject {ltoDrive}: {DeviceCommunicationApi.EjectDrive(ltoDrive)}");
    }

    public void Unmount(ILtoDrive ltoDrive)
    {
        Logger.Debug($"Unmount {ltoDrive}: {DeviceCommunicationApi.Unmount(ltoDrive)}");
    }

    public void Repair(ILtoDrive ltoDrive)
    {
        Logger.Debug($"Repair {ltoDrive}: {DeviceCommunicationApi.Repair(ltoDrive)}");
    }

    /// <returns>The output of LTFS's format command.</returns>
    public string Format(ILtoDrive ltoDrive, string ltoName, string ltoSerial)
    {
        return DeviceCommunicationApi.Format(ltoDrive, ltoName, ltoSerial);
    }

    /// <returns>The node of the drive mounted at the drive letter of driveInfo, or null.</returns>
    public LtoNode GetLtoNodeByDriveInfo(DriveInfo driveInfo)
    {
        if (driveInfo == null)
        {
            return null;
        }

        var driveLetter = driveInfo.Name.Substring(0, 1);
        // A snapshot of the nodes is searched, so changes to LtoNodes during the search do not
        // break the enumeration.
        return LtoNodes.ToList().FirstOrDefault(node =>
            string.Equals(node.LtoDrive.AssignedDriveLetter, driveLetter, StringComparison.OrdinalIgnoreCase));
    }

    public void SetSource(INode source)
    {
        _source = source;
    }

    public void SetDestinationNodes(IEnumerable<INode> destinations)
    {
        // The sequence is copied, so later changes to the caller's collection do not change the
        // selection.
        _destinations = destinations.ToList();
    }

    /// <summary>
    /// Builds one transfer from the source to each destination, queues them and starts those that can
    /// run; then source and destinations are cleared.
    /// </summary>
    public async Task CreateTransfers(TransferType transferType)
    {
        // Both parts are needed. Otherwise the call only warns, and the selection stays as it is.
        if (_source == null || _destinations.Count == 0)
        {
            Logger.Warn($"No {transferType.GetEnumDescription()} transfer created: source or destination missing");
            return;
        }

        // True when there is more than one destination; it is passed to each source clone.
        var simultaneousArchives = _destinations.Count > 1;
        // Read once, so all transfers built in this call agree on Connect, even if the connection
        // changes during the loop.
        var connectEnabled = ConnectController.Instance.IsConnected;
        foreach (var destinationNode in _destinations)
        {
            // New SourceNode and DestinationNode wrappers are made for each destination, so every
            // transfer gets its own clones of the index roots.
            var source = new SourceNode(_source);
            var destination = new DestinationNode(destinationNode);
            // The transfer reads the source's index root when it is built, so it is cloned first.
            await source.CopyIndexRootAsync(simultaneousArchives);
            await destination.CopyIndexRootAsync(false);

            var transfer = new Transfer(Guid.NewGuid(), source, destination, transferType,
                new TransferSettings(transferType), connectEnabled);
            if (connectEnabled)
            {
                InitializeConnectTransfers(transfer.Identifier, transferType, source, destination);
            }

            AddTransfer(transfer);
            Logger.Info($"{transferType.GetEnumDescription()} transfer queued: {source.SourceDescription} to {destination.DestinationRoot}");
        }

        // The selection is cleared only after every transfer is queued. ResetSourceAndDestinations
        // then tells listeners the selection is empty.
        _source = null;
        _destinations = new List<INode>();
        ResetSourceAndDestinations?.Invoke(this, EventArgs.Empty);

        StartQueuedTransfers();
    }

    public Transfer CreateNextSpanningTransfer(Transfer previousSpanningTransfer)
    {
        // The next part is only queued here. It starts at the next StartQueuedTransfers call,
        // which any transfer's execution event makes.
        var transfer = new Transfer(Guid.NewGuid(), previousSpanningTransfer);
        AddTransfer(transfer);
        return transfer;
    }

    public void InitializeConnectTransfers(Guid identifier, TransferType transferType, SourceNode source, DestinationNode destination)
    {
        ConnectController.Instance.AddTransfer(identifier, transferType.GetEnumDescription(), source.SourceDescription,
            destination.DestinationRoot);
    }

    private void AddTransfer(Transfer transfer)
    {
        // The handler is attached before the transfer enters the queue and is detached when the
        // transfer is deleted.
        transfer.ExecutionEvent += Transfer_ExecutionEvent;
        Transfers.Add(transfer);
    }

    /// <summary>Starts each queued transfer whose source and destination are free.</summary>
    private void StartQueuedTransfers()
    {
        lock (_transferStartLock)
        {
            // A snapshot is enumerated, so changes to Transfers made while transfers start do not
            // break the loop. ExecuteAsync is not awaited, so the started transfers run side by
            // side.
            foreach (var transfer in Transfers.ToList().Where(transfer => transfer.CanExecute()))
            {
                _ = transfer.ExecuteAsync();
            }
        }
    }

    private void Transfer_ExecutionEvent(object sender, TransferExecutionEventArgs e)
    {
        // Only transfers queued through AddTransfer subscribe, so the sender is always a Transfer.
        var transfer = (Transfer)sender;
        switch (e)
        {
            case TransferStartedEventArgs:
                EngineStatus = EngineStatus.BUSY;
                break;
            // A deleted transfer is unsubscribed and dropped, and the queue is scanned again,
            // since a waiting transfer may now be able to run.
            case TransferDeletionEventArgs:
                transfer.ExecutionEvent -= Transfer_ExecutionEvent;
                Transfers.Remove(transfer);
                StartQueuedTransfers();
                break;
            default:
                // Only a completion with no other transfer still running sets IDLE. For example,
                // with two transfers running, the first completion leaves the status BUSY. Every
                // event other than start and deletion scans the queue again.
                if (e is TransferCompletionEventArgs && !Transfers.ToList().Any(other => other.IsRunning()))
                {
                    EngineStatus = EngineStatus.IDLE;
                }

                StartQueuedTransfers();
                break;
        }
    }

    protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
