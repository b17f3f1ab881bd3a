/*
 * Runs one archive, retrieve or migrate job between a source node and a destination node, and
 * reports its status, progress and time estimates to bindings, to event subscribers and, when
 * enabled, to ConnectController. A transfer starts QUEUED, or PREPARING while the source is still
 * cloning its index. ExecuteAsync then runs once on the thread pool. It finds or waits for a
 * destination tape, marks node statuses, waits for index cloning, filters and checks for
 * duplicates, compares the size needed with free space and runs a copy engine. An archive that
 * does not fit is split into spanning parts, and each part creates and starts the next. The copy
 * engine reports back through WriteProgress and VerifyProgress, whose handlers update the byte
 * counts, percentages and expected time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using FenleNex.Win.Canister.HardwareInterface.Enums;
using Indexing.Entities;
using Newtonsoft.Json;
using FenleNex.Win.Canister.CanisterEngine.Entities.Filter;
using FenleNex.Win.Canister.CanisterEngine.Enums;
using FenleNex.Win.Canister.CanisterEngine.Interfaces;
using FenleNex.Win.Canister.HardwareInterface;
using FenleNex.Win.Canister.Utilities.CanisterSettings;
using FenleNex.Win.Canister.Utilities.Indexing.Entities;
using FenleNex.Win.SharedDependencies.Connect;
using FenleNex.Win.SharedDependencies.StorageBrowser.FileSystemInfo;
using FenleNex.Win.SharedDependencies.StorageBrowser.Indexing;
using FenleNex.Win.SharedDependencies.Utilities.Collection;
using FenleNex.Win.SharedDependencies.Utilities.Enums;
using FenleNex.Win.SharedDependencies.Utilities.Formatting;
using FenleNex.Win.SharedDependencies.Utilities.Notification;
using FenleNex.Win.SharedDependencies.Utilities.Settings;
using log4net;
using LtoDriveStatus = FenleNex.Win.Canister.HardwareInterface.Enums.LtoDriveStatus;

namespace FenleNex.Win.Canister.CanisterEngine.Entities
{
    /// <summary>
    /// Holds the state of a single transfer and drives it from start to finish. Status, progress
    /// and spanning properties raise PropertyChanged. Status and progress changes are also pushed
    /// to ConnectController when Connect is enabled.
    /// </summary>
    public class Transfer : ITransfer, INotifyPropertyChanged
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

        /// <summary>
        /// Shared with the copy engine through CreateCopyEngine, so one Cancel call stops the tape
        /// wait, the index wait, duplicate detection and the copy itself.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Assigned only at the start of ExecuteAsync, from TransferSettings.HashType. Before that,
        /// HashType returns the enum's default value, and UpdateConnectTransferStatus uses that
        /// value.
        /// </summary>
        private HashTypeEnum _hashType;
        /// <summary>
        /// Gates every Connect update in this class. The next spanning part copies it from the
        /// previous part.
        /// </summary>
        private bool _connectEnabled;

        /// <summary>
        /// Set as soon as ExecuteAsync is called and never cleared here. After that, CanExecute
        /// returns false, so a transfer instance runs at most once.
        /// </summary>
        private bool _executeAsyncCalled;
        /// <summary>
        /// Prefix for log lines. The constructor sets it for archive and migrate transfers.
        /// SetDestination keeps it only for archive transfers and empties it otherwise.
        /// </summary>
        private string _transferLoggingIdentifier;

        // Status
        private CanisterTransferStatus _canisterTransferStatus;
        private string _errorDescription;
        /// <summary>
        /// Created anew by StartTransfer for each run. It holds MigrateCopyEngine or CopyEngine,
        /// depending on TransferType.
        /// </summary>
        private ICopyEngine _copyEngine;
        private TimeSpan _expectedTimeRemaining;
        private string _currentFile;
        private int _copyProgress;
        private int _verificationProgress;

        // Spanning
        private bool _spanning;
        /// <summary>
        /// True when the current spanning part is expected to write the rest of the data. When
        /// true, ExecuteAsync creates no further part and sends the final notification instead of
        /// the next-tape request.
        /// </summary>
        private bool _lastSpanningPart;
        private string _spanningLabel;
        /// <summary>
        /// Drive used by the previous spanning part. A continuation part uses it to find the LTO
        /// node and watch it for a new tape while it has no Destination.
        /// </summary>
        private DriveInfo _spanningDriveInfo;
        /// <summary>
        /// Destination path of the previous part. SetDestination reuses it on the new tape so every
        /// spanning part writes to the same path.
        /// </summary>
        private string _spanningDestinationPath;

        /// <summary>
        /// True for the four terminal statuses only. CANCELING and the spanning wait statuses count
        /// as not completed.
        /// </summary>
        private bool IsCompleted => CanisterTransferStatus.In(
            CanisterTransferStatus.CANCELED,
            CanisterTransferStatus.FAILED,
            CanisterTransferStatus.SUCCEEDED,
            CanisterTransferStatus.COMPLETED_WITH_WARNINGS);

        public string TapeName { get; set; } = string.Empty;

        /// <summary>
        /// Builds a new, non-spanning transfer. If the source index is still being cloned, the byte
        /// totals and Speed objects are left unset and the status is PREPARING. Otherwise they are
        /// filled from the source index right away.
        /// </summary>
        public Transfer(Guid identifier, SourceNode source, DestinationNode destination, TransferType transferType,
            TransferSettings transferSettings, bool connectEnabled = false)
        {
            _cancellationTokenSource = new CancellationTokenSource();

            Identifier = identifier;
            Source = source;
            Destination = destination;
            DestinationFolder = destination.DestinationFolder;
            // Only archive and migrate transfers get a logging prefix, taken from the destination.
            // Retrieve transfers log without one.
            _transferLoggingIdentifier = transferType switch
            {
                TransferType.ARCHIVE => destination.TransferLoggingIdentifier,
                TransferType.MIGRATE => destination.TransferLoggingIdentifier,
                _ => string.Empty
            };

            // For an archive the tape is the destination, so its label names the transfer. For
            // retrieve and migrate the source label is used.
            TapeName = transferType == TransferType.ARCHIVE ? destination.VolumeLabel : source.VolumeLabel;

            TransferType = transferType;
            // Progress<T> captures the SynchronizationContext of the constructing thread. The two
            // handlers run on that context if there is one, and on the thread pool otherwise.
            WriteProgress = new Progress<ByteProgress>(HandleWriteProgressUpdates);
            VerifyProgress = new Progress<ByteProgress>(HandleVerifyProgressUpdates);
            CurrentFile = string.Empty;
            CopyProgress = 0;
            VerificationProgress = 0;
            CopyCounter = 0;
            FilteredCounter = 0;
            DuplicateCounter = 0;
            CanisterTransferStatus = CanisterTransferStatus.QUEUED;
            TransferSettings = transferSettings;
            // If Source Node is still Cloning the root, transfer should not be started.
            if (Source.CloningIndexRootInProgress)
            {
                // -1 marks that the index root is not loaded yet. ExecuteAsync checks for this
                // value after the cloning wait and then reads IndexRoot and its size from the
                // source.
                TotalBytesToProcess = -1;
                CanisterTransferStatus = CanisterTransferStatus.PREPARING;
                // When cloning finishes, the status returns to QUEUED so CanExecute can succeed,
                // and subscribers are told through TransferIndexClonedEventArgs. No Speed objects
                // are made here, because ExecuteAsync creates them later.
                Source.IndexCloned += (sender, args) =>
                {
                    CanisterTransferStatus = CanisterTransferStatus.QUEUED;
                    ExecutionEvent?.Invoke(this, new TransferIndexClonedEventArgs());
                };
            }
            else
            {
                IndexRoot = Source.IndexRoot;
                TotalBytesToProcess = Source.IndexRoot.Size;
                WriteSpeed = new Speed(TotalBytesToProcess);
                // VerificationSpeed stays null when no hash is used. CurrentVerificationSpeed,
                // HandleVerifyProgressUpdates and UpdateExpectedTimeRemaining all check for that
                // null.
                if (TransferSettings.HashType != HashTypeEnum.NONE)
                {
                    VerificationSpeed = new Speed(TotalBytesToProcess);
                }
            }
            _connectEnabled = connectEnabled;
        }

        /// <summary>
        /// Builds the next spanning part from a finished part. Destination and DestinationFolder
        /// are left unset, so ExecuteAsync first waits for a new tape in the drive the previous
        /// part used.
        /// </summary>
        public Transfer(Guid identifier, Transfer previousSpanningTransfer)
        {
            _cancellationTokenSource = new CancellationTokenSource();
            Identifier = identifier;
            Source = previousSpanningTransfer.Source;
            _spanningDriveInfo = previousSpanningTransfer.Destination.DriveInfo;
            _spanningDestinationPath = previousSpanningTransfer.Destination.DestinationPath;
            // The drive name is shown in the next-tape and format-tape notifications.
            SpanningDestinationName = _spanningDriveInfo.Name;
            TransferType = previousSpanningTransfer.TransferType;
            WriteProgress = new Progress<ByteProgress>(HandleWriteProgressUpdates);
            VerifyProgress = new Progress<ByteProgress>(HandleVerifyProgressUpdates);
            CurrentFile = string.Empty;
            CopyProgress = 0;
            VerificationProgress = 0;
            CopyCounter = 0;
            FilteredCounter = 0;
            DuplicateCounter = 0;
            CanisterTransferStatus = CanisterTransferStatus.QUEUED;
            Spanning = previousSpanningTransfer.Spanning;
            SpanningLabel = previousSpanningTransfer.SpanningLabel;
            // Part numbers count up from 1, which is the number set when the first part goes
            // spanning.
            SpanningPart = previousSpanningTransfer.SpanningPart + 1;
            // Dictionary is a reference type, so this part and the previous one share one map. The
            // label that SetDestination adds for this part is visible through the earlier part as
            // well.
            SpanningParts = previousSpanningTransfer.SpanningParts;
            TransferSettings = previousSpanningTransfer.TransferSettings;

            // Update IndexRoot
            IndexRoot = Source.IndexRoot;
            Logger.Debug($"New spanning part created for {IndexRoot.Items} items");

            Logger.Debug(
                $"{previousSpanningTransfer.CopyCounter + previousSpanningTransfer.FilteredCounter + previousSpanningTransfer.DuplicateCounter} items handled in previous part");
            // Update number of items, because part of the transfer is already done in the previous tape
            IndexRoot.Items = Source.IndexRoot.Items - previousSpanningTransfer.CopyCounter -
                              previousSpanningTransfer.FilteredCounter - previousSpanningTransfer.DuplicateCounter;
            Logger.Debug($"{IndexRoot.Items} items remaining");

            // Starts again from the full source size. ExecuteAsync then subtracts filtered bytes,
            // and SetSpanningPointAndBytesToProcess may trim the total further to what fits on the
            // new tape.
            TotalBytesToProcess = Source.IndexRoot.Size;
            WriteSpeed = new Speed(TotalBytesToProcess);
            if (TransferSettings.HashType != HashTypeEnum.NONE)
            {
                VerificationSpeed = new Speed(TotalBytesToProcess);
            }

            _connectEnabled = previousSpanningTransfer._connectEnabled;
        }

        /// <summary>
        /// Set Destination node and volume label for Transfer Log file
        /// </summary>
        public async Task SetDestination(LtoNode node)
        {
            // A spanning part has no Destination until this call, so it uses the path saved from
            // the previous part.
            node.DestinationPath = Spanning ? _spanningDestinationPath : Destination.DestinationPath;
            var destinationNode = new DestinationNode(node);
            // Index cloning of the new destination is started but not awaited. ExecuteAsync waits
            // afterwards while Destination.CloningIndexRootInProgress is true.
            destinationNode.CopyIndexRootAsync(false);
            Destination = destinationNode;
            DestinationFolder = destinationNode.DestinationFolder;
            _transferLoggingIdentifier = TransferType == TransferType.ARCHIVE ? destinationNode.TransferLoggingIdentifier : string.Empty;
            TapeName = TransferType == TransferType.ARCHIVE ? destinationNode.VolumeLabel : Source.VolumeLabel;

            if (Spanning)
            {
                // Records which tape label holds this part number. Dictionary.Add throws if the
                // part number is already present.
                SpanningParts.Add(SpanningPart, destinationNode.VolumeLabel);
                if (_connectEnabled)
                {
                    // Each new spanning tape is registered with Connect as a transfer under the
                    // same identifier.
                    CanEngineProvider.Instance.InitializeConnectTransfers(Identifier, TransferType, Source, Destination);
                }
            }
        }

        public Guid Identifier { get; }
        public DateTime Started { get; set; }
        public DateTime Finished { get; set; }

        /// <summary>
        /// Both ends are set from outside this class. The value is only meaningful once Finished
        /// has been assigned.
        /// </summary>
        public TimeSpan Duration => Finished.Subtract(Started);

        public SourceNode Source { get; }
        public DestinationNode Destination { get; private set; }
        public ICanisterIndexRoot IndexRoot { get; private set; }
        public string DestinationFolder { get; set; }
        public string FinalDestinationRoot { get; set; }
        public TransferType TransferType { get; }

        /// <summary>
        /// Setting the same value does nothing. On a real change, Connect is updated before
        /// PropertyChanged fires, so the Connect status is already current when listeners react.
        /// </summary>
        public CanisterTransferStatus CanisterTransferStatus
        {
            get => _canisterTransferStatus;
            set
            {
                if (_canisterTransferStatus != value)
                {
                    _canisterTransferStatus = value;
                    if (_connectEnabled)
                    {
                        UpdateConnectTransferStatus();
                    }
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Switched by the progress handlers: TRANSFER while write progress arrives, VERIFICATION
        /// once verify progress arrives.
        /// </summary>
        public TransferProcessState TransferProcessState { get; private set; }
        public string ErrorDescription
        {
            get => _errorDescription;
            set
            {
                _errorDescription = value;
                OnPropertyChanged();
            }
        }

        public IProgress<ByteProgress> WriteProgress { get; set; }
        public IProgress<ByteProgress> VerifyProgress { get; set; }
        public ISpeed WriteSpeed { get; set; }
        public ISpeed VerificationSpeed { get; set; }
        public long CurrentWriteSpeed => WriteSpeed?.CurrentSpeed ?? 0;
        public long CurrentVerificationSpeed => VerificationSpeed?.CurrentSpeed ?? 0;

        /// <summary>
        /// The event fires only when the new estimate is smaller than the stored one. For example,
        /// 120 s to 90 s raises it, while 90 s to 100 s stores the value silently.
        /// </summary>
        public TimeSpan ExpectedTimeRemaining
        {
            get => _expectedTimeRemaining;
            set
            {
                var fireUpdateEvent = _expectedTimeRemaining.TotalSeconds - value.TotalSeconds > 0;
                _expectedTimeRemaining = value;
                if (fireUpdateEvent)
                {
                    OnPropertyChanged(nameof(ExpectedTimeRemaining));
                }
            }
        }

        public string CurrentFile
        {
            get => _currentFile;
            private set
            {
                if (_currentFile != value)
                {
                    _currentFile = value;
                    OnPropertyChanged();
                }
            }
        }
        public long TotalBytesToProcess { get; private set; }
        public long TotalBytesDuplicate { get; private set; }
        public long CurrentBytesTransferred { get; private set; }
        public long CurrentBytesVerified { get; private set; }

        /// <summary>
        /// Integer percentage, 0 to 100 in normal runs. It is set by HandleWriteProgressUpdates and
        /// forced to 100 by EnsureProgressComplete.
        /// </summary>
        public int CopyProgress
        {
            get => _copyProgress;
            set
            {
                if (_copyProgress != value)
                {
                    _copyProgress = value;
                    if (_connectEnabled)
                    {
                        UpdateConnectTransferStatus();
                    }
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Sends totals, progress, speed, remaining seconds and the mapped status to
        /// ConnectController. Without a hash, or when duplicates are not verified, duplicate bytes
        /// are left out of the total. With hashing, the processed count is the average of written
        /// and verified bytes.
        /// </summary>
        private void UpdateConnectTransferStatus()
        {
            if (!_connectEnabled)
            {
                return;
            }
            // Example: 1000 total bytes and 200 duplicate bytes give 800 to process when HashType
            // is NONE. With a hash and VerifyDuplicates true, all 1000 count.
            var bytesToProcess = HashType == HashTypeEnum.NONE || !TransferSettings.VerifyDuplicates
                ? TotalBytesToProcess - TotalBytesDuplicate
                : TotalBytesToProcess;
            // With hashing, 600 written and 400 verified bytes report 500 processed. That value is
            // half of the combined write and verify work.
            var bytesProcessed = HashType == HashTypeEnum.NONE ? CurrentBytesTransferred : (CurrentBytesTransferred + CurrentBytesVerified) / 2;
            FenleNex.Win.SharedDependencies.Connect.ConnectController.Instance
                .UpdateTransfer(Identifier, DestinationFolder, bytesToProcess, bytesProcessed, CurrentWriteSpeed,
                    (long)ExpectedTimeRemaining.TotalSeconds, ConnectTransferStatusAdapter(CanisterTransferStatus));
        }

        public int CopyCounter { get; set; }
        public int FilteredCounter { get; set; }
        public int DuplicateCounter { get; set; }

        public TransferSettings TransferSettings { get; }

        /// <summary>
        /// Maps engine statuses onto the coarser Connect statuses. Statuses not listed, such as the
        /// spanning wait and tape states, fall through to PENDING.
        /// </summary>
        private SharedDependencies.Connect.TransferStatus ConnectTransferStatusAdapter(CanisterTransferStatus canisterTransferStatus)
        {
            return canisterTransferStatus switch
            {
                CanisterTransferStatus.QUEUED or 
                    CanisterTransferStatus.STARTED => SharedDependencies.Connect.TransferStatus.PENDING,
                CanisterTransferStatus.INDEXING or 
                    CanisterTransferStatus.DUPLICATE_DETECT => SharedDependencies.Connect.TransferStatus.INDEXING,
                CanisterTransferStatus.PROCESSING => SharedDependencies.Connect.TransferStatus.TRANSFERRING,
                CanisterTransferStatus.CANCELING => SharedDependencies.Connect.TransferStatus.CANCELING,
                CanisterTransferStatus.CANCELED => SharedDependencies.Connect.TransferStatus.CANCELLED,
                CanisterTransferStatus.FINISHING or 
                    CanisterTransferStatus.CLEANING => SharedDependencies.Connect.TransferStatus.COMPLETING,
                CanisterTransferStatus.FAILED => SharedDependencies.Connect.TransferStatus.FAILED,
                CanisterTransferStatus.SUCCEEDED => SharedDependencies.Connect.TransferStatus.COMPLETED,
                CanisterTransferStatus.COMPLETED_WITH_WARNINGS => SharedDependencies.Connect.TransferStatus.COMPLETED_WITH_WARNINGS,
                CanisterTransferStatus.PREPARING => SharedDependencies.Connect.TransferStatus.INDEXING,
                _ => SharedDependencies.Connect.TransferStatus.PENDING
            };
        }

        /// <summary>
        /// Integer percentage set by HandleVerifyProgressUpdates. Like CopyProgress, it triggers a
        /// Connect update and PropertyChanged only when it changes.
        /// </summary>
        public int VerificationProgress
        {
            get => _verificationProgress;
            set
            {
                if (_verificationProgress != value)
                {
                    _verificationProgress = value;
                    if (_connectEnabled)
                    {
                        UpdateConnectTransferStatus();
                    }
                    OnPropertyChanged();
                }
            }
        }

        public HashTypeEnum HashType => _hashType;

        public string TransferLogFile { get; set; }

        /// <summary>
        /// Added to get rid of precision error when two dates are read from
        /// the destination and the other read from the source, several milli or microsecond
        /// differences are detected.
        /// The CreationTime and LastAccessTimes have be adjusted to account for this issue.
        /// </summary>
        private bool DatesEqualOnLowAccuracy(DateTime dateTime1, DateTime dateTime2)
        {
            // Two times count as equal when they are less than two seconds apart: 20,000,000
            // ticks. A 1.9 s gap compares equal, while exactly 2.0 s does not.
            return Math.Abs(dateTime1.Ticks - dateTime2.Ticks) < TimeSpan.TicksPerSecond * 2;
        }

        public bool CanExecute()
        {
            // A transfer still PREPARING returns false here until the IndexCloned handler puts it
            // back to QUEUED.
            var statusCanStart = CanisterTransferStatus == CanisterTransferStatus.QUEUED;
            var notExecuteAsyncCalled = !_executeAsyncCalled;
            var sourceNotBusy = Source.IsIdle(TransferType);
            // If current instance is Spanning, Transfer will not have a destination.
            var destinationNotBusy = Destination?.IsIdle(TransferType) ?? true;
            // All four conditions must hold, so a busy source or destination node keeps the
            // transfer queued without changing its status.
            return statusCanStart && notExecuteAsyncCalled && sourceNotBusy && destinationNotBusy;
        }

        /// <summary>
        /// Any status other than QUEUED and the four terminal ones counts as running. That includes
        /// PREPARING, CANCELING and the spanning wait statuses.
        /// </summary>
        public bool IsRunning()
        {
            return !CanisterTransferStatus.In(
                CanisterTransferStatus.QUEUED,
                CanisterTransferStatus.SUCCEEDED,
                CanisterTransferStatus.COMPLETED_WITH_WARNINGS,
                CanisterTransferStatus.CANCELED,
                CanisterTransferStatus.FAILED);
        }

        /// <summary>
        /// Set only when ExecuteAsync catches an OperationCanceledException, not when a queued
        /// transfer is canceled directly.
        /// </summary>
        public bool Canceled { get; set; }
        public bool FatalException { get; set; }

        public string SpanningLabel
        {
            get => _spanningLabel;
            private set
            {
                _spanningLabel = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Zero for a transfer that never went spanning. ExecuteAsync sets it to 1 when the first
        /// part starts spanning, and each continuation adds one.
        /// </summary>
        public int SpanningPart { get; private set; }
        /// <summary>
        /// Null until the transfer goes spanning. It then maps each part number to the volume label
        /// of its tape.
        /// </summary>
        public Dictionary<int, string> SpanningParts { get; private set; }
        public string SpanningDestinationName { get; private set; }
        public DriveInfo SpanningDriveInfo => _spanningDriveInfo;

        public bool Spanning
        {
            get => _spanning;
            private set
            {
                _spanning = value;
                OnPropertyChanged();
            }
        }

        public bool LastSpanningPart
        {
            get => _lastSpanningPart;
            set
            {
                _lastSpanningPart = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Called from the finally block, so both bars end at 100 whether the transfer succeeded,
        /// was canceled or failed.
        /// </summary>
        private void EnsureProgressComplete()
        {
            CopyProgress = 100;
            VerificationProgress = 100;
        }

        public Task ExecuteAsync()
        {
            // Set before the work is queued, so CanExecute turns false immediately and a second
            // scheduler pass cannot start this transfer again.
            _executeAsyncCalled = true;
            return Task.Run(async () =>
            {
                try
                {
                    // Only a spanning continuation has no Destination. It blocks here until a
                    // usable tape is found or the transfer is canceled.
                    if (Destination == null)
                    {
                        // Wait until a new destination is set
                        await StartWaitingForNewTapeAsync(_cancellationTokenSource.Token);
                        // If the wait ended because of cancellation, this throws so the catch
                        // block below marks the transfer CANCELED.
                        _cancellationTokenSource.Token.ThrowIfCancellationRequested();
                    }
                    else if (TransferType == TransferType.ARCHIVE &&
                             Destination.DestinationRoot != Destination.DriveInfo.VolumeLabel)
                    {
                        // If no LTO node is found for the drive, the transfer goes on with the
                        // destination it already has.
                        var ltoNode = CanEngineProvider.Instance.GetLtoNodeByDriveInfo(Destination.DriveInfo);
                        if (ltoNode != null)
                        {
                            // The destination Volume Label is changed by the user. i.e. In Explorer after the transfer has been created.
                            // Therefore, we need to index the new TAPE here.
                            await IndexNewTapeAndSetAsDestination(ltoNode);
                        }
                    }

                    // In case the instance is a retrieving transfer, the Destination is a LtoNode, which does not necessarily have an index root.
                    // Therefore, check if it's null, and in that case trigger index root with autoPurge: false
                    if (Destination.IndexRoot == null)
                    {
                        // Started without being awaited. The cloning wait a few lines below holds
                        // the transfer until this index is ready.
                        Destination.CopyIndexRootAsync(false);
                    }

                    // Marks the tape-side node busy: the destination for archive, the source for
                    // retrieve, and both nodes for migrate. SetLtoNodeTransferStatus later resets
                    // the same nodes to IDLE.
                    if (TransferType == TransferType.ARCHIVE)
                    {
                        Destination.SetNodeTransferStatus(NodeTransferStatus.ARCHIVING);
                    }
                    else if (TransferType == TransferType.RETRIEVE)
                    {
                        Source.SetNodeTransferStatus(NodeTransferStatus.RETRIEVING);
                    }
                    else
                    {
                        Source.SetNodeTransferStatus(NodeTransferStatus.MIGRATING);
                        Destination.SetNodeTransferStatus(NodeTransferStatus.MIGRATING);
                    }

                    ExecutionEvent?.Invoke(this, new TransferStartedEventArgs());
                    // The hash type is fixed from this point. UpdateConnectTransferStatus and the
                    // progress math use it through HashType.
                    _hashType = TransferSettings.HashType;

                    if (Source.CloningIndexRootInProgress || Destination.CloningIndexRootInProgress)
                    {
                        CanisterTransferStatus = CanisterTransferStatus.INDEXING;
                    }
                    
                    // Polls every five seconds. Cancellation is noticed at the next check, so it
                    // can take up to five seconds to take effect here.
                    while (Source.CloningIndexRootInProgress || Destination.CloningIndexRootInProgress)
                    {
                        _cancellationTokenSource.Token.ThrowIfCancellationRequested();
                        Task.Delay(5000).Wait();
                    }

                    // Picks up the index root that the constructor could not load while the source
                    // was still cloning.
                    if (TotalBytesToProcess == -1)
                    {
                        IndexRoot = Source.IndexRoot;
                        TotalBytesToProcess = Source.IndexRoot.Size;
                    }
                    Logger.Debug("Source size before filtering & duplicate detect: " + ByteFormatting.FormatAsExplorerFileSize(TotalBytesToProcess));
                    CanisterTransferStatus = CanisterTransferStatus.DUPLICATE_DETECT;
                    // Lowers TotalBytesToProcess by filtered bytes, sets TotalBytesDuplicate, and
                    // marks each source file's DuplicateType or FilteredOut for the copy engine.
                    var duplicatesFilteredResult = FilterOutAndDuplicateDetect(_cancellationTokenSource.Token);
                    Logger.Debug("Source size after filtering items out: " + ByteFormatting.FormatAsExplorerFileSize(TotalBytesToProcess));
                    Logger.Debug("Duplicates size found: " + ByteFormatting.FormatAsExplorerFileSize(TotalBytesDuplicate));

                    // Rebuilt with the filtered total, because the earlier Speed objects were
                    // sized before filtering.
                    WriteSpeed = new Speed(TotalBytesToProcess);
                    if(TransferSettings.HashType != HashTypeEnum.NONE)
                    {
                        VerificationSpeed = new Speed(TotalBytesToProcess);
                    }

                    // Includes the bytes of identical duplicates, because only filtered bytes were
                    // subtracted. The fit check therefore assumes every remaining file may be
                    // written.
                    var sizeNeeded = TotalBytesToProcess;

                    var demoModeActive = DeviceCommunicationProvider.Instance.DemoModeActive;
                    long availableDestinationSpace;

                    var forcedMaximumTapeSize =
                        RegistrySettings.Instance.GetValue<string>("ForcedSpanningMaximumTapeSize");
                    // In demo mode, free space comes from demodriveinfo.json at the drive root
                    // when that file exists. The registry maximum is not applied in demo mode.
                    if (demoModeActive)
                    {
                        var demoDriveInfoFile = new FileInfo(Path.Combine(Destination.DriveInfo.RootDirectory.FullName,
                            "demodriveinfo.json"));
                        if (demoDriveInfoFile.Exists)
                        {
                            availableDestinationSpace = JsonConvert.DeserializeObject<DemoDriveInfo>(
                                File.ReadAllText(demoDriveInfoFile.FullName)).AvailableFreeSpace;
                        }
                        else
                        {
                            availableDestinationSpace = Destination.DriveInfo.AvailableFreeSpace;
                        }
                    }
                    else
                    {
                        availableDestinationSpace = Destination.DriveInfo.AvailableFreeSpace;
                        // A forced maximum applies only when it is below the real tape size.
                        // Example: a 12 TB tape with 10 TB free has 2 TB used, so a 5 TB maximum
                        // leaves 3 TB. A maximum below the used space gives 0. A non-numeric value
                        // makes long.Parse throw, and the transfer ends FAILED.
                        if (!string.IsNullOrEmpty(forcedMaximumTapeSize) &&
                            long.Parse(forcedMaximumTapeSize) < Destination.DriveInfo.TotalSize)
                        {
                            var usedSpace = Destination.DriveInfo.TotalSize - availableDestinationSpace;
                            availableDestinationSpace = Math.Max(long.Parse(forcedMaximumTapeSize) - usedSpace, 0);
                        }
                    }
                    Logger.Debug("Free space on destination: " + ByteFormatting.FormatAsExplorerFileSize(availableDestinationSpace));
                    // Nothing is left to write, so the transfer is canceled with a reason that
                    // tells the user whether duplicates, filters or both removed every file.
                    if (duplicatesFilteredResult.Item3.In(DupeDetectResult.ALL_DUPLICATES, DupeDetectResult.ALL_FILTERED, DupeDetectResult.ALL_DUPLICATES_AND_FILTERED))
                    {
                        if (duplicatesFilteredResult.Item3 is DupeDetectResult.ALL_DUPLICATES)
                        {
                            ErrorDescription = Localization.Properties.Canister.TransferCanceledReasonAlreadyTransferred;
                        }
                        else if (duplicatesFilteredResult.Item3 is DupeDetectResult.ALL_FILTERED)
                        {
                            ErrorDescription = Localization.Properties.Canister.TransferCanceledReasonAllFilesFiltered;
                        }
                        else
                        {
                            // duplicatesFilteredResult fits in neither of the two checks above,
                            // hence it must be of type DupeDetectResult.ALL_DUPLICATES_AND_FILTERED
                            ErrorDescription =
                                Localization.Properties.Canister.TransferCanceledReasonAllFilesFilteredAndAlreadyTransferred;
                        }
                        CanisterTransferStatus = CanisterTransferStatus.CANCELED;
                        // A spanning part with nothing left to write ends the chain, so no further
                        // part is created.
                        if (Spanning)
                        {
                            // It can be assumed this is the last Spanning part, even though we did not confirm by checking the availableDestination volume.
                            LastSpanningPart = true;
                        }
                        SetLtoNodeTransferStatus(NodeTransferStatus.IDLE);
                    }
                    else if (sizeNeeded > availableDestinationSpace) // not enough space available.
                    {
                        if (TransferType == TransferType.ARCHIVE)
                        {
                            // The first overflow turns the transfer into part 1 and records the
                            // current tape's label. Later parts keep the Spanning flag inherited
                            // from the previous part.
                            if (!Spanning)
                            {
                                Logger.Debug($"Not enough space, going into Spanning ({ByteFormatting.FormatAsExplorerFileSize(sizeNeeded)} needed, {ByteFormatting.FormatAsExplorerFileSize(availableDestinationSpace)} free)");
                                Spanning = true;
                                SpanningPart = 1;
                                SpanningParts = new Dictionary<int, string>
                                {
                                    {
                                        SpanningPart, Destination.VolumeLabel
                                    }
                                };
                            }
                            // Marks the last file that fits and limits TotalBytesToProcess to the
                            // bytes before that point. The copy engine then writes only this part.
                            SetSpanningPointAndBytesToProcess(availableDestinationSpace);
                            await StartTransfer();
                        }
                        else
                        {
                            ErrorDescription = Localization.Properties.Canister.TransferCanceledReasonDoesNotFit;
                            CanisterTransferStatus = CanisterTransferStatus.CANCELED;
                        }
                    }
                    else
                    {
                        // Everything fits. For a spanning chain, this makes the current part the
                        // last one.
                        if (Spanning)
                        {
                            // No Spanning split necessary, we've reached the last part.
                            LastSpanningPart = true;
                            Logger.Debug("This will be the last Spanning part.");
                        }
                        
                        await StartTransfer();
                    }
                    
                    if (Spanning && !LastSpanningPart && CanisterTransferStatus != CanisterTransferStatus.CANCELED)
                    {
                        // Start a new Spanning transfer for the rest.
                        // It will wait for a tape if it's not in Ready state.
                        Logger.Debug("Creating next spanning transfer.");
                        // The next part is started without being awaited, so this part's task
                        // finishes on its own. The nodes are not reset to IDLE here, because the
                        // chain still needs the drive.
                        CanEngineProvider.Instance.CreateNextSpanningTransfer(this).ExecuteAsync();
                    }
                    else 
                    {
                        // Execute one final time to make sure the network connection is cleaned up
                        DisconnectIfMappedNetworkDrive();
                        // Also reached for canceled and failed copies. The completion event is
                        // raised only if the status is one of the four terminal values.
                        SetLtoNodeTransferStatus(NodeTransferStatus.IDLE);
                        if (IsCompleted)
                        {
                            ExecutionEvent?.Invoke(this, new TransferCompletionEventArgs());                            
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    CanisterTransferStatus = CanisterTransferStatus.CANCELED;
                    Canceled = true;
                    DisconnectIfMappedNetworkDrive();
                    SetLtoNodeTransferStatus(NodeTransferStatus.IDLE);
                }
                catch (Exception ex)
                {
                    // Any other exception ends the transfer as FAILED, and its message is shown as
                    // the error description.
                    CanisterTransferStatus = CanisterTransferStatus.FAILED;
                    ErrorDescription = ex.Message;
                    DisconnectIfMappedNetworkDrive();
                    SetLtoNodeTransferStatus(NodeTransferStatus.IDLE);

                    Logger.Error("Exception occurred during transfer: " + ex.Message);
                }
                finally
                {
                    EnsureProgressComplete();
                    try
                    {
                        // A spanning part that is not the last asks the user for the next tape,
                        // naming the drive.
                        if (Spanning && !LastSpanningPart)
                        {
                            // Send a notification to request new Tape
                            Logger.Debug("Sending notification to request new tape for the next Spanning part.");
                            NotificationHelper.SendNotification(
                                SettingProvider.Instance.OSVersion,
                                SettingProvider.Instance.AppName,
                                Localization.Properties.Canister.NotificationTransferNextTapeHeader,
                                string.Format(Localization.Properties.Canister.NotificationTransferNextTapeDescription,
                                    SpanningDestinationName), 
                                new Uri(SettingProvider.Instance.CompleteLogoPath));
                        }
                        else
                        {
                            var notificationHeader = string.Empty;
                            var notificationDescription = string.Empty;
                            // Statuses other than these four leave the header and description
                            // empty, so the notification is sent with no text.
                            switch (CanisterTransferStatus)
                            {
                                case CanisterTransferStatus.CANCELED:
                                    notificationHeader =
                                        Localization.Properties.Canister.NotificationTransferCanceledHeader;
                                    notificationDescription =
                                        Localization.Properties.Canister.NotificationTransferCanceledDescription;
                                    break;
                                case CanisterTransferStatus.FAILED:
                                    notificationHeader =
                                        Localization.Properties.Canister.NotificationTransferFailedHeader;
                                    notificationDescription =
                                        Localization.Properties.Canister.NotificationTransferFailedDescription;
                                    break;
                                case CanisterTransferStatus.SUCCEEDED:
                                    notificationHeader =
                                        Localization.Properties.Canister.NotificationTransferSuccessfulHeader;
                                    notificationDescription =
                                        Localization.Properties.Canister.NotificationTransferSuccessfulDescription;
                                    break;
                                case CanisterTransferStatus.COMPLETED_WITH_WARNINGS:
                                    notificationHeader =
                                        Localization.Properties.Canister.NotificationTransferWarningsHeader;
                                    notificationDescription =
                                        Localization.Properties.Canister.NotificationTransferWarningsDescription;
                                    break;
                            }

                            // Every non-archive type, migrate included, is worded as a retrieve in
                            // the header.
                            notificationHeader = string.Format(notificationHeader,
                                TransferType == TransferType.ARCHIVE
                                    ? Localization.Properties.Canister.NotificationTransferArchive
                                    : Localization.Properties.Canister.NotificationTransferRetrieve);
                            notificationDescription = string.Format(notificationDescription, Source.SourceDescription,
                                Destination.DestinationRoot);
                            NotificationHelper.SendNotification(SettingProvider.Instance.OSVersion,
                                SettingProvider.Instance.AppName, notificationHeader, notificationDescription,
                                new Uri(SettingProvider.Instance.CompleteLogoPath));
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Error("Exception occurred while trying to send a notification: " + e.Message);
                    }
                }
            });
        }

        /// <summary>
        /// The status goes to STARTED here. HandleWriteProgressUpdates switches it to PROCESSING
        /// once the engine reports its first bytes.
        /// </summary>
        private async Task StartTransfer()
        {
            CanisterTransferStatus = CanisterTransferStatus.STARTED;
            _copyEngine = CreateCopyEngine();
            await _copyEngine.ExecuteAsync();
        }

        /// <summary>
        /// Disconnects from a network drive, if the transfer was originating from or ending at a network drive
        /// </summary>
        private void DisconnectIfMappedNetworkDrive()
        {
            // An archive reads from the source, so a mapped network drive can only be on that
            // side. Retrieve and migrate transfers disconnect the destination side instead.
            if (TransferType == TransferType.ARCHIVE)
            {
                Source.DisconnectIfMappedNetworkDrive();
            }
            else
            {
                Destination.DisconnectIfMappedNetworkDrive();
            }
        }

        /// <summary>
        /// Sets the Lto node(s) status. If it's a retrieve, only the source node is set to the <see cref="NodeTransferStatus"/> status.
        /// If it's an archive, only the destination node is set; otherwise both nodes are set.
        /// </summary>
        private void SetLtoNodeTransferStatus(NodeTransferStatus status)
        {
            if (TransferType == TransferType.ARCHIVE)
            {
                // A spanning part canceled before it got a tape has no Destination. Its node is
                // found through the previous part's drive, and nothing is done if no node is
                // found.
                if (Destination == null)
                {
                    CanEngineProvider.Instance.GetLtoNodeByDriveInfo(SpanningDriveInfo)?.SetNodeTransferStatus(status);
                }
                else
                {
                    Destination.SetNodeTransferStatus(status);
                }
            }
            else if (TransferType == TransferType.RETRIEVE)
            {
                Source.SetNodeTransferStatus(status);
            }
            else
            {
                Source.SetNodeTransferStatus(status);
                Destination.SetNodeTransferStatus(status);
            }
        }
        
        /// <summary>
        /// This method waits for a new tape, until user has inserted it into a drive or cancels the transfer.
        /// </summary>
        private async Task StartWaitingForNewTapeAsync(CancellationToken cancellationToken)
        {
            // The format request is sent only once per wait, so the user is not notified every
            // five seconds.
            var formatTapeNotificationSent = false;
            CanisterTransferStatus = CanisterTransferStatus.SPANNING_WAITING_FOR_NEW_TAPE;
            while (!cancellationToken.IsCancellationRequested)
            {
                // Check if a new tape is present
                LtoNode ltoNode = null;
                try
                {
                    // A failed lookup is logged and treated like an empty drive, so the loop keeps
                    // polling.
                    ltoNode = CanEngineProvider.Instance.GetLtoNodeByDriveInfo(SpanningDriveInfo);
                }
                catch (Exception ex)
                {
                    Logger.Debug("Exception: " + ex.Message);
                }

                if (ltoNode != null)
                {
                    // Refreshes the drive state before it is read, so each round sees the tape
                    // that is in the drive now.
                    ltoNode.UpdateNodeFromHardwareLayer();
                    if (ltoNode.LtoDriveStatus == LtoDriveStatus.MEDIA_NOT_READY)
                    {
                        CanisterTransferStatus = CanisterTransferStatus.SPANNING_LOADING_NEW_TAPE;
                    }
                    else if (ltoNode.DriveInfo.IsReady)
                    {
                        // A ready drive that does not report LTFS_MEDIA leaves the status
                        // unchanged and is checked again next round.
                        if (ltoNode.LtoDriveStatus == LtoDriveStatus.LTFS_MEDIA)
                        {
                            // Set new Tape as destination
                            await IndexNewTapeAndSetAsDestination(ltoNode);
                            break;
                        }
                    }
                    else if (ltoNode.LtoDriveStatus == LtoDriveStatus.NO_LTFS_MEDIA)
                    {
                        // Update status
                        CanisterTransferStatus = CanisterTransferStatus.SPANNING_TAPE_NEEDS_FORMATTING;
                        if (!formatTapeNotificationSent)
                        {
                            // Send notification
                            try
                            {
                                NotificationHelper.SendNotification(
                                    SettingProvider.Instance.OSVersion,
                                    SettingProvider.Instance.AppName,
                                    Localization.Properties.Canister.NotificationTransferFormatTapeHeader,
                                    string.Format(Localization.Properties.Canister.
                                            NotificationTransferFormatTapeDescription,
                                        SpanningDestinationName),
                                    new Uri(SettingProvider.Instance.CompleteLogoPath));
                                // Only set to true when it has succeeded, to make sure we send a notification when that's not the case.
                                formatTapeNotificationSent = true;
                            }
                            catch (Exception e)
                            {
                                Logger.Error("Exception occurred while trying to send a notification: " + e.Message);
                            }
                        }
                    }
                }

                try
                {
                    // Check again in 5 seconds
                    await Task.Delay(5000, cancellationToken);
                }
                catch (TaskCanceledException e)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// This method is used to set a new Destination while a Transfer is waiting for the Tape to be inserted by the user.
        /// </summary>
        private async Task IndexNewTapeAndSetAsDestination(LtoNode ltoNode)
        {
            // The label is reset and index creation is started, not awaited, before SetDestination
            // builds the DestinationNode from this node.
            ltoNode.ResetVolumeLabel();
            ltoNode.CreateIndexRootAsync();
            await SetDestination(ltoNode);
        }

        /// <summary>
        /// Walks every source file once. It marks files that fail the filter rules and classifies
        /// files already on the destination by comparing modified time and size. It returns the
        /// identical count, the filtered count and a summary of whether nothing is left to write.
        /// </summary>
        private (int, int, Enum) FilterOutAndDuplicateDetect(CancellationToken cancellationToken)
        {
            Logger.Info(_transferLoggingIdentifier + "Duplicate Detect - Start...");
            Logger.Info(_transferLoggingIdentifier + "Duplicate Detect will enumerate folders and contents.");
            long duplicatesSize = 0;
            long filteredSize = 0;

            var sourceEnumerator = IndexRoot.GetIterator();
            var handledItems = 0;
            var identicalCount = 0;
            var filteredCount = 0;
            var sourceNewerCount = 0;
            var sourceOlderCount = 0;
            var modifiedDateOnlyEqualsSizeDifferentCount = 0;
            var duplicatesFilteredOrBothResult = DupeDetectResult.DEFAULT;
            // Loop through Source files
            foreach (var fileInfo in sourceEnumerator.TraverseFiles())
            {
                cancellationToken.ThrowIfCancellationRequested();
                // Make sure current file was not a root. ( for example in migration )
                if (fileInfo.OperationResult != null)
                {
                    filteredSize += fileInfo.FileInformation.Size;
                    continue;
                }
                
                handledItems++;
                // Validate against filter rules
                if (FilterRuleHelper.Pass(TransferSettings.FilterRules, new FileInformation(fileInfo.FullPath)))
                {
                    IndexFile destinationFileInfo;
                    // When the index root holds only contents, the root folder name is added
                    // before lookup. For example, a root at D:\Photos and relative path 2020\a.jpg
                    // are looked up as Photos\2020\a.jpg.
                    if (!IndexRoot.FileOrCollection)
                    {
                        // Index root only contains contents right now. Therefore relative paths are freeing used 
                        // improperly and need to have the root added directly. JIRA-6642
                        var operationRootName = Path.GetFileName(IndexRoot.GetPath());
                        destinationFileInfo =
                           Destination.IndexRoot.Find(Path.Join(operationRootName, fileInfo.RelativePath));
                    }
                    else
                    {
                        destinationFileInfo =
                            Destination.IndexRoot.Find(fileInfo.RelativePath);
                    }

                    // A file not found on the destination keeps its DuplicateType unchanged and is
                    // copied normally.
                    if (destinationFileInfo != null) // File exists in destination
                    {
                        if (DatesEqualOnLowAccuracy(fileInfo.FileInformation.LastWriteTimeUtc,
                                destinationFileInfo.FileInformation.LastWriteTimeUtc)) // Files are generated the same way
                        {
                            // Only identical files add to duplicatesSize. Same-date files with a
                            // different size, and newer or older files, are flagged but their
                            // bytes still count as work.
                            if (fileInfo.FileInformation.Size == destinationFileInfo.FileInformation.Size) // Identity
                            {
                                fileInfo.DuplicateType = DuplicateType.IDENTICAL;
                                duplicatesSize += fileInfo.FileInformation.Size;
                                identicalCount++;
                                Logger.Debug(
                                    $"Duplicate found: {fileInfo.FullPath} - {destinationFileInfo.FullPath} - Identical");
                            }
                            else
                            {
                                fileInfo.DuplicateType = DuplicateType.MODIFIED_DATE_ONLY_EQUALS_SIZE_DIFFERENT;
                                modifiedDateOnlyEqualsSizeDifferentCount++;
                                Logger.Debug(
                                    $"Duplicate found: {fileInfo.FullPath} - {destinationFileInfo.FullPath} - Same date, different size");
                            }
                        }
                        else if (fileInfo.FileInformation.LastWriteTimeUtc >
                                 destinationFileInfo.FileInformation.LastWriteTimeUtc) // source file has been modified
                        {
                            fileInfo.DuplicateType = DuplicateType.SOURCE_NEWER;
                            sourceNewerCount++;
                            Logger.Debug($"Duplicate found: {fileInfo.FullPath} - {destinationFileInfo.FullPath} - Source is newer");
                        }
                        else if (fileInfo.FileInformation.LastWriteTimeUtc <
                                 destinationFileInfo.FileInformation.LastWriteTimeUtc) // destination file has been modified
                        {
                            fileInfo.DuplicateType = DuplicateType.SOURCE_OLDER;
                            sourceOlderCount++;
                            Logger.Debug($"Duplicate found: {fileInfo.FullPath} - {destinationFileInfo.FullPath} - Source is older");
                        }
                    }
                }
                else
                {
                    // Filtered files are flagged for the copy engine, and their bytes are removed
                    // from TotalBytesToProcess after the loop.
                    fileInfo.FilteredOut = true;
                    filteredSize += fileInfo.FileInformation.Size;
                    filteredCount++;
                }

                // Logs progress every LOG_ENUMERATION_STEP handled items, so long enumerations
                // show activity in the log.
                if (handledItems > 0 && handledItems % SettingProvider.LOG_ENUMERATION_STEP == 0)
                {
                    Logger.Info($"Duplicate Detect - Processed {handledItems} items");
                }
            }

            // Duplicates are not subtracted here. They are kept in TotalBytesDuplicate, which the
            // progress handlers and UpdateConnectTransferStatus subtract when needed.
            TotalBytesToProcess -= filteredSize;
            TotalBytesDuplicate = duplicatesSize;
            Logger.Info($"{_transferLoggingIdentifier}Duplicate Detect - Finished ({identicalCount} identical duplicates found, " +
                        $"{modifiedDateOnlyEqualsSizeDifferentCount} existing with different size, {sourceNewerCount} newer and {sourceOlderCount} older items)");
            
            if (filteredCount > 0)
            {
                Logger.Info($"{_transferLoggingIdentifier}{filteredCount} file(s) were filtered out due to filter settings.");
            }

            // Checked in order, so zero handled items also gives ALL_DUPLICATES. Example: 10
            // handled with 10 filtered gives ALL_FILTERED, and 4 identical plus 6 filtered gives
            // ALL_DUPLICATES_AND_FILTERED. Anything else stays DEFAULT.
            if (handledItems == identicalCount)
            {
                duplicatesFilteredOrBothResult = DupeDetectResult.ALL_DUPLICATES;
            }
            else if (handledItems == filteredCount)
            {
                duplicatesFilteredOrBothResult = DupeDetectResult.ALL_FILTERED;
            }
            else if (handledItems == identicalCount + filteredCount)
            {
                duplicatesFilteredOrBothResult = DupeDetectResult.ALL_DUPLICATES_AND_FILTERED;
            }

            return (identicalCount, filteredCount, duplicatesFilteredOrBothResult);
        }

        /// <summary>
        /// Given a size equal to the total free space remaining on the TAPE, this method marks the IndexFile after which
        /// the next TAPE should be inserted and limits the bytes to process accordingly. Assumption/Precondition: the passed
        /// size is smaller than the total size to be written, meaning that a spanning point must be found. Additionally, the transfer is spanning
        /// </summary>
        private void SetSpanningPointAndBytesToProcess(long freeSpace)
        {
            var aggregatedSizeDuringIteration = 0L;
            IndexFile spanningPoint = null;
            // Adds up file sizes in traversal order and stops at the first file that would
            // overflow. Example: with 100 bytes free and files of 40, 50 and 30, the 50-byte file
            // becomes the spanning point and 90 bytes are processed. Files flagged as filtered or
            // duplicate are not skipped, so their sizes count too.
            foreach (var file in IndexRoot.GetIterator().TraverseFiles())
            {
                if (file.OperationResult != null)
                {
                    // When dealing with the Iterator created in this method, it is fine to not count root directories
                    // that have failed. When creating a new iterator to enumerate the moved files, root directories
                    // will be re-added and counted again and throw the aggregated value off. JIRA-6583
                    continue;
                }
                // If the next file exceeds the size left on the Tape, we've reached the Spanning Point
                if (aggregatedSizeDuringIteration + file.FileInformation.Size > freeSpace)
                {
                    break;
                }

                spanningPoint = file;
                aggregatedSizeDuringIteration += file.FileInformation.Size;
            }

            // If the very first file is larger than the free space, no spanning point is set and
            // TotalBytesToProcess keeps its previous value.
            if (spanningPoint != null)
            {
                spanningPoint.IsSpanningPoint = true;
                TotalBytesToProcess = aggregatedSizeDuringIteration;
                Logger.Debug(spanningPoint.FullPath + " is set as SpanningPoint");
            }
        }

        /// <summary>
        /// Migrate transfers get MigrateCopyEngine, while archive and retrieve get CopyEngine. Both
        /// receive this transfer and the shared cancellation source.
        /// </summary>
        private ICopyEngine CreateCopyEngine()
        {
            switch (TransferType)
            {
                case TransferType.MIGRATE:
                    return new MigrateCopyEngine(IndexRoot, this, _transferLoggingIdentifier, _cancellationTokenSource);
                default:
                    return new CopyEngine(IndexRoot, this, _transferLoggingIdentifier, _cancellationTokenSource);
            }
        }

        /// <summary>
        /// Adds the write estimate and, when verification runs, the verification estimate. A
        /// negative verification estimate is replaced by a write-side estimate from the average
        /// write speed. Example: 60 s left to write plus 40 s left to verify gives 100 s.
        /// </summary>
        private void UpdateExpectedTimeRemaining()
        {
            var expectedTimeRemaining = new TimeSpan(0);
            if (WriteSpeed != null)
            {
                expectedTimeRemaining += WriteSpeed.ExpectedTimeRemaining;
            }

            if (VerificationSpeed != null)
            {
                try
                {
                    if (VerificationSpeed.ExpectedTimeRemaining.TotalSeconds < 0)
                    {
                        expectedTimeRemaining += WriteSpeed.ExpectedTimeRemainingBasedOnAverageSpeed(WriteSpeed.AverageSpeed);
                    }
                    else
                    {
                        expectedTimeRemaining += VerificationSpeed.ExpectedTimeRemaining;
                    }
                }
                catch (OverflowException)
                {
                    // Will get thrown when the expected duration is too high for a TimeSpan. Anything above TimeSpan.MaxValue counts for that
                    expectedTimeRemaining = TimeSpan.MaxValue;
                }
            }

            ExpectedTimeRemaining = expectedTimeRemaining;
        }

        /// <summary>
        /// A queued or already completed transfer is simply marked CANCELED, and a deletion event
        /// asks its owner to remove it. Any other status, including PREPARING, cancels the token,
        /// and ExecuteAsync or the copy engine then sets the final status.
        /// </summary>
        public void Cancel()
        {
            if (_cancellationTokenSource != null)
            {
                // If the status is queued, or already completed, simply delete the transfer. 
                // Otherwise, attempt to cancel it.
                if (CanisterTransferStatus == CanisterTransferStatus.QUEUED || IsCompleted)
                {
                    CanisterTransferStatus = CanisterTransferStatus.CANCELED;
                    ExecutionEvent?.Invoke(this, new TransferDeletionEventArgs());
                }
                else
                {
                    Logger.Info(_transferLoggingIdentifier + $"User canceled {TransferType.GetEnumDescription()} Transfer");
                    _cancellationTokenSource.Cancel();
                }
            }
        }

        private void HandleWriteProgressUpdates(ByteProgress byteProgress)
        {
            // Progress is counted only in PROCESSING. In STARTED, the first report with bytes
            // switches the status to PROCESSING, but that report itself is not counted.
            if (CanisterTransferStatus == CanisterTransferStatus.PROCESSING)
            {
                TransferProcessState = TransferProcessState.TRANSFER;
                CurrentFile = byteProgress.FileName;
                CurrentBytesTransferred = byteProgress.BytesProcessed;
                if (TotalBytesToProcess > 0)
                {
                    WriteSpeed.UpdateSpeed(byteProgress);
                    // Duplicates are excluded from the base. Example: 1000 total bytes, 200
                    // duplicate bytes and 400 transferred bytes give 400 / 800 = 50%.
                    var percentage = ((double)CurrentBytesTransferred / (TotalBytesToProcess - TotalBytesDuplicate)) * 100;
                    CopyProgress = Convert.ToInt32(Math.Round(percentage, 0));
                }

                UpdateExpectedTimeRemaining();
            }
            else if (CanisterTransferStatus == CanisterTransferStatus.STARTED)
            {
                if (byteProgress.BytesProcessed > 0)
                {
                    CanisterTransferStatus = CanisterTransferStatus.PROCESSING;
                }
            }
        }

        private void HandleVerifyProgressUpdates(ByteProgress byteProgress)
        {
            // Unlike the write handler, this one does not check the status, so verify reports are
            // applied in any state.
            TransferProcessState = TransferProcessState.VERIFICATION;
            CurrentFile = byteProgress.FileName;
            CurrentBytesVerified = byteProgress.BytesProcessed;
            if (TotalBytesToProcess > 0)
            {
                VerificationSpeed?.UpdateSpeed(byteProgress);
                // Duplicates count toward the base only when they are verified too. Example: 1000
                // total, 200 duplicate and 400 verified bytes give 50% without VerifyDuplicates
                // and 40% with it.
                var totalBytesToProcess = TotalBytesToProcess - (TransferSettings.VerifyDuplicates ? 0 : TotalBytesDuplicate);
                var percentage = ((double)CurrentBytesVerified / totalBytesToProcess) * 100;
                VerificationProgress = Convert.ToInt32(Math.Round(percentage, 0));
            }

            UpdateExpectedTimeRemaining();
        }

        
        // Event handlers
        public event TransferExecutionEventHandler ExecutionEvent;
        /// <summary>
        /// Raised on whatever thread changes a property. That is the thread pool for ExecuteAsync,
        /// and the captured context or the thread pool for the progress handlers.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name. ExpectedTimeRemaining passes its
        /// name explicitly.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


    }
}
