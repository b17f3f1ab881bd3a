/*
 * Copies a transfer's files and optionally checks them. ExecuteAsync runs the work on a pool
 * thread. CopyFiles walks the files of the index root that have no result yet, stopping after a
 * spanning point, and HandleFile gives each file a result or queues it in _filesToVerify. When a
 * hash type is chosen, VerifyFiles reads both copies of every queued file after all copying is
 * done. After completion, cancellation or a failure, FinishAsync updates the directories gathered
 * in _changedDirectories, writes the transfer log, cleans up the destination tape when the
 * transfer was not canceled, and sets the final status. Counters and progress live on the
 * Transfer; hashes and results live on each IndexFile.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Security.Cryptography;
using FenleNex.Win.Canister.CanisterEngine.Enums;
using FenleNex.Win.Canister.CanisterEngine.Interfaces;
using FenleNex.Win.Canister.CanisterEngine.Services;
using FenleNex.Win.Canister.HardwareInterface;
using FenleNex.Win.Canister.Utilities.Indexing.Entities;
using FenleNex.Win.SharedDependencies.Utilities.Enums;
using FenleNex.Win.SharedDependencies.Utilities.Formatting;
using Indexing.Entities;
using log4net;
using Newtonsoft.Json;

namespace FenleNex.Win.Canister.CanisterEngine.Entities;

/// <summary>
/// Runs a transfer's copy: each file of the index root goes to the destination and is hashed as it is
/// read; then source and destination are read back and their hashes compared with the one taken while
/// copying. Each file gets its result, the transfer its counters, times, status and transfer log.
/// </summary>
public class CopyEngine : ICopyEngine
{
    protected static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

    protected readonly ICanisterIndexRoot _indexRoot;
    protected readonly Transfer _transfer;
    protected readonly string _transferLoggingIdentifier;
    protected readonly FileIOParameters _fileIOParameters;
    private readonly CancellationTokenSource _cancellationTokenSource;
    /// <summary>
    /// False only for HashTypeEnum.NONE. It turns on read hashing during the copy and the
    /// verification pass after it.
    /// </summary>
    private readonly bool _verify;
    private readonly HashTypeEnum _hashAlgorithmType;
    /// <summary>
    /// Filled while files are handled and read only by VerifyFiles, so verification starts after
    /// every file is copied.
    /// </summary>
    private readonly List<VerificationItem> _filesToVerify = new();
    /// <summary>
    /// A set, so a folder with many changed files is updated once in FinishAsync.
    /// </summary>
    private readonly HashSet<IndexDirectory> _changedDirectories = new();
    /// <summary>
    /// Started on each file and never stopped, so the elapsed time runs from the first write,
    /// including the time between files.
    /// </summary>
    private readonly Stopwatch _writeStopwatch = new();
    private readonly Stopwatch _verifyStopwatch = new();
    /// <summary>
    /// Total bytes of every file in this transfer. It feeds write progress, the demo byte count and
    /// the summary log line.
    /// </summary>
    private long _bytesWritten;
    private long _bytesReadForVerification;
    /// <summary>
    /// Counts FileOperationFailure results. Any failure turns an otherwise successful run into
    /// COMPLETED_WITH_WARNINGS.
    /// </summary>
    private int _failedCounter;

    public CopyEngine(ICanisterIndexRoot indexRoot, Transfer transfer, string transferLoggingIdentifier,
        CancellationTokenSource cancellationTokenSource)
    {
        _indexRoot = indexRoot;
        _transfer = transfer;
        _transferLoggingIdentifier = transferLoggingIdentifier;
        _cancellationTokenSource = cancellationTokenSource;

        var hashType = transfer.TransferSettings.HashType;
        _verify = hashType != HashTypeEnum.NONE;
        // MD5 when chosen; XXHash otherwise, also when no hash type was chosen (FirstInFirstOut).
        _hashAlgorithmType = hashType == HashTypeEnum.MD5 ? HashTypeEnum.MD5 : HashTypeEnum.XXHash;
        // Reads and writes are synchronous and uncached: sources are opened with SequentialScan,
        // destinations with WriteThrough, and each file is flushed to disk when it is done.
        // Hashing happens while reading and only when verifying.
        _fileIOParameters = new FileIOParameters(useAsyncIORead: false, useAsyncIOWrite: false, useReadCache: false,
            useWriteCache: false, flushImmediately: true, bufferSize: (int)BufferSize.EightMB,
            useReadHashing: _verify, useWriteHashing: false, _hashAlgorithmType);
    }

#pragma warning disable CS0067 // ICopyEngine asks for it; the engine's state shows through the Transfer.
    public event PropertyChangedEventHandler PropertyChanged;
#pragma warning restore CS0067

    /// <summary>
    /// The folder the index root's files go to: the destination folder (tape folder, tape root or the
    /// folder of a disk), plus the root folder's own name where the root is a folder, as the duplicate
    /// detection of <see cref="Transfer"/> looks them up.
    /// </summary>
    protected string DestinationRoot
    {
        get
        {
            var destination = _transfer.Destination;
            // For an LTO destination with no DestinationPath this is the drive root, such as
            // "E:\". Otherwise it is that path, and for any other node type it is CommonPath.
            var basePath = destination.NodeType == NodeType.LTO
                ? string.IsNullOrEmpty(destination.DestinationPath) ? destination.DriveInfo.Name : destination.DestinationPath
                : destination.CommonPath;
            // For a folder root such as "D:\Footage\Day1" copied to "E:\", the files go under
            // "E:\Day1".
            return _indexRoot.FileOrCollection ? basePath : Path.Join(basePath, Path.GetFileName(_indexRoot.GetPath()));
        }
    }

    public async Task ExecuteAsync()
    {
        var token = _cancellationTokenSource.Token;
        // FinalDestinationRoot is set before the work starts, because GetDestinationPath builds
        // every target path from it.
        _transfer.Started = DateTime.UtcNow;
        _transfer.FinalDestinationRoot = DestinationRoot;
        try
        {
            await Task.Run(() =>
            {
                Logger.Info($"{_transferLoggingIdentifier}{_transfer.TransferType.GetEnumDescription()} - Copying to {_transfer.FinalDestinationRoot}");
                CopyFiles(token);
                if (_verify)
                {
                    VerifyFiles(token);
                }
            });
        }
        catch (OperationCanceledException)
        {
            Logger.Info($"{_transferLoggingIdentifier}{_transfer.TransferType.GetEnumDescription()} - Canceled");
            _transfer.CanisterTransferStatus = CanisterTransferStatus.CANCELING;
            _transfer.Canceled = true;
        }
        catch (Exception exception)
        {
            Logger.Error($"{_transferLoggingIdentifier}Transfer failed: {exception.Message}", exception);
            _transfer.FatalException = true;
            _transfer.ErrorDescription = exception.Message;
        }

        // Runs after every outcome, so a transfer log is written for canceled and failed runs as
        // well.
        await FinishAsync();
    }

    protected virtual void CopyFiles(CancellationToken token)
    {
        foreach (var file in FilesToTransfer())
        {
            // Cancellation is checked between files here and between buffers inside CopyFile.
            token.ThrowIfCancellationRequested();
            HandleFile(file, GetSourcePath(file), GetDestinationPath(file), token);
        }
    }

    /// <summary>The files of the index root not dealt with yet, up to and including the spanning point.</summary>
    protected IEnumerable<IndexFile> FilesToTransfer()
    {
        foreach (var file in _indexRoot.GetIterator().TraverseFiles())
        {
            // A file with a result was dealt with before: a failed root or a previous spanning part.
            if (file.OperationResult != null)
            {
                continue;
            }

            yield return file;
            // The spanning file itself is still handled. For files a, b and c with b as the
            // spanning point, a and b are handled here, and c has no result, so the next part
            // picks it up.
            if (file.IsSpanningPoint)
            {
                Logger.Info($"{_transferLoggingIdentifier}Spanning point reached at {file.FullPath}");
                yield break;
            }
        }
    }

    /// <summary>Where the file is read: its FullPath, joined with the platform's separator.</summary>
    protected string GetSourcePath(IndexFile file) => Path.Join(_indexRoot.GetPath(), file.RelativePath);

    /// <summary>
    /// Mirrors the source tree: FinalDestinationRoot "E:\Day1" and relative path "clips\a.mov" give
    /// "E:\Day1\clips\a.mov".
    /// </summary>
    protected string GetDestinationPath(IndexFile file) => Path.Join(_transfer.FinalDestinationRoot, file.RelativePath);

    /// <summary>
    /// Gives a file its result: filtered out, skipped as an identical duplicate, or copied. A copied file
    /// waits for verification when the transfer verifies.
    /// </summary>
    protected void HandleFile(IndexFile file, string sourcePath, string destinationPath, CancellationToken token)
    {
        // In a spanning transfer every handled file records its part, including filtered files and
        // duplicates.
        if (_transfer.Spanning)
        {
            file.SpanningPart = _transfer.SpanningPart;
        }

        // Filtering is checked first, so a filtered-out file is never counted as a duplicate.
        if (file.FilteredOut)
        {
            SetResult(file, new FileOperationFilteredOut());
            _transfer.FilteredCounter++;
            return;
        }

        // An identical duplicate is not copied. If it is queued for verification and later fails,
        // its Skipped result is replaced and the duplicate count goes down by one.
        if (file.DuplicateType == DuplicateType.IDENTICAL)
        {
            SetResult(file, new FileOperationSkipped());
            _transfer.DuplicateCounter++;
            if (_verify && _transfer.TransferSettings.VerifyDuplicates)
            {
                _filesToVerify.Add(new VerificationItem(file, sourcePath, destinationPath, true));
            }

            return;
        }

        // Shared with CopyFile, so the catch below knows how many bytes were done and whether the
        // failing step was on the source.
        var progress = new CopyProgress();
        try
        {
            var hash = CopyFile(sourcePath, destinationPath, file.Name, progress, token);
            // When verifying, the file gets no result yet. Its copy-time hash is stored, and its
            // directory is marked because the hashes changed without SetResult.
            if (_verify)
            {
                file.AddHash(HashOrigin.CopyReadHash, new HashValue(_hashAlgorithmType, hash));
                MarkChanged(file);
                _filesToVerify.Add(new VerificationItem(file, sourcePath, destinationPath, false));
            }
            else
            {
                SetResult(file, new FileOperationSuccess());
                _transfer.CopyCounter++;
            }
        }
        catch (OperationCanceledException)
        {
            // A half-written file is not left behind.
            if (File.Exists(destinationPath))
            {
                File.Delete(destinationPath);
            }

            // Rethrown so ExecuteAsync ends the whole transfer as canceled.
            throw;
        }
        catch (Exception exception)
        {
            // Any other error fails only this file, and the loop goes on with the next one.
            var reason = CopyFailureClassifier.Classify(exception, progress.OnSource, out var message, out _);
            Logger.Warn($"{_transferLoggingIdentifier}Copying {sourcePath} failed ({reason}): {message}");
            SetResult(file, new FileOperationFailure(file.Name, destinationPath, file.FileInformation.Size,
                progress.BytesProcessed, file.Hashes, reason, message, exception));
        }
    }

    /// <summary>
    /// Copies one file, hashing the bytes as they are read, and gives the destination the source's times.
    /// </summary>
    /// <returns>The hash of the bytes read, or null without hashing.</returns>
    private string CopyFile(string sourcePath, string destinationPath, string fileName, CopyProgress progress,
        CancellationToken token)
    {
        // Null when read hashing is off. A using declaration accepts null.
        using var hashAlgorithm = _fileIOParameters.UseReadHashing ? CreateHashAlgorithm() : null;
        var buffer = new byte[_fileIOParameters.BufferSize];

        // OnSource is true around opening the source and each read, and false around creating the
        // destination and each write, so a failure can be placed on the right side.
        progress.OnSource = true;
        using (var source = OpenRead(sourcePath))
        {
            progress.OnSource = false;
            // Creates any missing folders of the target path.
            Directory.CreateDirectory(Path.GetDirectoryName(destinationPath)!);
            // FileMode.Create overwrites an existing file.
            using var destination = new FileStream(destinationPath, FileMode.Create, FileAccess.Write, FileShare.None,
                _fileIOParameters.BufferSize,
                (_fileIOParameters.UseAsyncIOWrite ? FileOptions.Asynchronous : FileOptions.None) |
                (_fileIOParameters.UseWriteCache ? FileOptions.None : FileOptions.WriteThrough));
            _writeStopwatch.Start();
            while (true)
            {
                token.ThrowIfCancellationRequested();
                progress.OnSource = true;
                // A return of 0 marks the end. An empty file leaves the loop at once, and its hash
                // is the hash of zero bytes.
                var read = source.Read(buffer, 0, buffer.Length);
                if (read == 0)
                {
                    break;
                }

                // The hash is fed the bytes as read, before they are written, so it describes the
                // source data.
                hashAlgorithm?.TransformBlock(buffer, 0, read, null, 0);
                progress.OnSource = false;
                destination.Write(buffer, 0, read);
                progress.BytesProcessed += read;
                _bytesWritten += read;
                // Reports bytes summed over all files of the transfer so far, with the time since
                // the first write.
                _transfer.WriteProgress?.Report(new ByteProgress(fileName, _bytesWritten, _writeStopwatch.ElapsedMilliseconds));
            }

            if (_fileIOParameters.FlushImmediately)
            {
                // Flush(true) also pushes the operating system's buffers to the disk.
                destination.Flush(true);
            }
        }

        if (_fileIOParameters.WriteFileAttributes)
        {
            // Times are set after the destination stream is closed, because writing to and closing
            // the file would change its last-write time.
            File.SetCreationTimeUtc(destinationPath, File.GetCreationTimeUtc(sourcePath));
            File.SetLastWriteTimeUtc(destinationPath, File.GetLastWriteTimeUtc(sourcePath));
        }

        if (hashAlgorithm == null)
        {
            return null;
        }

        hashAlgorithm.TransformFinalBlock(Array.Empty<byte>(), 0, 0);
        return ToHashString(hashAlgorithm.Hash);
    }

    /// <summary>
    /// Reads every file to verify back from source and destination and compares the hashes with the one
    /// taken while copying (or, for a duplicate, with each other).
    /// </summary>
    private void VerifyFiles(CancellationToken token)
    {
        Logger.Info($"{_transferLoggingIdentifier}Verifying {_filesToVerify.Count} file(s)");
        foreach (var item in _filesToVerify)
        {
            token.ThrowIfCancellationRequested();
            // onSource tells Classify whether the failing read was of the source or of the
            // destination.
            var file = item.File;
            var onSource = true;
            try
            {
                var sourceHash = HashFile(item.SourcePath, file.Name, token);
                file.AddHash(HashOrigin.VerificationSourceHash, new HashValue(_hashAlgorithmType, sourceHash));
                onSource = false;
                var destinationHash = HashFile(item.DestinationPath, file.Name, token);
                file.AddHash(HashOrigin.VerificationDestinationHash, new HashValue(_hashAlgorithmType, destinationHash));
                MarkChanged(file);

                // For a copied file the expected hash is the copy-time hash. For a duplicate there
                // is no copy, so the source hash is expected and only the destination is really
                // compared.
                var expectedHash = item.Duplicate ? sourceHash : file.Hashes[HashOrigin.CopyReadHash].Hash;
                // A source that changed since the copy is reported as such, even if the
                // destination matches the copy-time hash.
                if (sourceHash != expectedHash)
                {
                    SetVerificationFailure(item, Localization.Properties.Canister.VerificationFailedSourceChanged);
                }
                else if (destinationHash != expectedHash)
                {
                    SetVerificationFailure(item, Localization.Properties.Canister.VerificationFailedHashMismatch);
                }
                else if (!item.Duplicate)
                {
                    SetResult(file, new FileOperationSuccess());
                    _transfer.CopyCounter++;
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception exception)
            {
                // Errors other than cancellation fail only this file and verification goes on;
                // cancellation is rethrown above to end the run.
                var reason = CopyFailureClassifier.Classify(exception, onSource, out var message, out _);
                Logger.Warn($"{_transferLoggingIdentifier}Verifying {item.SourcePath} failed ({reason}): {message}");
                SetVerificationFailure(item, message, reason, exception);
            }
        }
    }

    private void SetVerificationFailure(VerificationItem item, string message,
        CopyFileFailureReason reason = CopyFileFailureReason.FileCorrupt, Exception exception = null)
    {
        Logger.Warn($"{_transferLoggingIdentifier}Verification failed for {item.SourcePath}: {message}");
        // A failed duplicate no longer counts as a duplicate but as a failure.
        if (item.Duplicate)
        {
            _transfer.DuplicateCounter--;
        }

        var file = item.File;
        // A verification failure records the whole file size as processed, because both copies
        // were read in full.
        SetResult(file, new FileOperationFailure(file.Name, item.DestinationPath, file.FileInformation.Size,
            file.FileInformation.Size, file.Hashes, reason, message, exception));
    }

    private string HashFile(string path, string fileName, CancellationToken token)
    {
        using var hashAlgorithm = CreateHashAlgorithm();
        using var stream = OpenRead(path);
        var buffer = new byte[_fileIOParameters.BufferSize];
        _verifyStopwatch.Start();
        int read;
        while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
        {
            // Cancellation is checked after each read.
            token.ThrowIfCancellationRequested();
            hashAlgorithm.TransformBlock(buffer, 0, read, null, 0);
            // Source and destination are both read: each byte verified counts once.
            _bytesReadForVerification += read;
            // For a 10 MB file, reading both copies adds 20 MB to the total, and 10 MB is
            // reported.
            _transfer.VerifyProgress?.Report(new ByteProgress(fileName, _bytesReadForVerification / 2,
                _verifyStopwatch.ElapsedMilliseconds));
        }

        hashAlgorithm.TransformFinalBlock(Array.Empty<byte>(), 0, 0);
        return ToHashString(hashAlgorithm.Hash);
    }

    /// <summary>
    /// FileShare.Read lets others read the file while it is open, but not write to it.
    /// </summary>
    private FileStream OpenRead(string path) =>
        new(path, FileMode.Open, FileAccess.Read, FileShare.Read, _fileIOParameters.BufferSize,
            (_fileIOParameters.UseAsyncIORead ? FileOptions.Asynchronous : FileOptions.None) |
            (_fileIOParameters.UseReadCache ? FileOptions.None : FileOptions.SequentialScan));

    /// <summary>
    /// XXH64 is used for every type other than MD5.
    /// </summary>
    private HashAlgorithm CreateHashAlgorithm() =>
        _hashAlgorithmType == HashTypeEnum.MD5 ? MD5.Create() : XXH64.Create();

    /// <summary>
    /// Lowercase hex. Every hash compared in VerifyFiles comes from here, so the strings compare
    /// equal exactly when the bytes do.
    /// </summary>
    private static string ToHashString(byte[] hash) => Convert.ToHexString(hash).ToLowerInvariant();

    private void SetResult(IndexFile file, IOperationResult result)
    {
        // Replaces any earlier result, as when a verification failure overrides a duplicate's
        // Skipped.
        file.OperationResult = result;
        if (result is FileOperationFailure)
        {
            _failedCounter++;
        }

        MarkChanged(file);
    }

    private void MarkChanged(IndexFile file)
    {
        // The cast assumes every file's parent is an IndexDirectory.
        _changedDirectories.Add((IndexDirectory)file.Parent);
    }

    /// <summary>
    /// Saves the results, sets the final status, writes the transfer log and, on a tape, brings its
    /// catalog up to date and writes its manifest.
    /// </summary>
    private async Task FinishAsync()
    {
        // Saves the results and hashes of each touched folder once.
        foreach (var directory in _changedDirectories)
        {
            directory.Update();
        }

        // An interim status while the transfer log is written.
        _transfer.CanisterTransferStatus = _transfer.Canceled ? CanisterTransferStatus.CANCELING : CanisterTransferStatus.FINISHING;
        _transfer.Finished = DateTime.UtcNow;
        _transfer.TransferLogFile = new TransferLogBuilder(LicenseValidationHelper.GetLicenseState(), _transfer,
            _transfer.Source, _transfer.Destination).WriteReport(_indexRoot);
        Logger.Info($"{_transferLoggingIdentifier}Transfer log: {_transfer.TransferLogFile}");

        // Cleanup is skipped for a canceled transfer. Its errors are only logged, so they do not
        // change the final status.
        if (!_transfer.Canceled)
        {
            _transfer.CanisterTransferStatus = CanisterTransferStatus.CLEANING;
            try
            {
                await CleanUpAsync();
            }
            catch (Exception exception)
            {
                Logger.Error($"{_transferLoggingIdentifier}Finishing the transfer failed: {exception.Message}");
            }
        }

        // Precedence runs canceled, then fatal error, then any failed file, then success. For
        // example, one failed file out of 100 gives COMPLETED_WITH_WARNINGS.
        _transfer.CanisterTransferStatus = _transfer.Canceled ? CanisterTransferStatus.CANCELED
            : _transfer.FatalException ? CanisterTransferStatus.FAILED
            : _failedCounter > 0 ? CanisterTransferStatus.COMPLETED_WITH_WARNINGS
            : CanisterTransferStatus.SUCCEEDED;
        Logger.Info($"{_transferLoggingIdentifier}{_transfer.TransferType.GetEnumDescription()} - {_transfer.CanisterTransferStatus.GetEnumDescription()} " +
                    $"({_transfer.CopyCounter} copied, {_transfer.DuplicateCounter} duplicates, {_transfer.FilteredCounter} filtered out, " +
                    $"{ByteFormatting.FormatAsExplorerFileSize(_bytesWritten)} written)");
    }

    /// <summary>
    /// On a destination tape: counts the bytes in demo mode, indexes the tape anew, writes its manifest and,
    /// when the transfer goes on on another tape, ejects it. Then does what the settings ask after
    /// archiving or retrieving.
    /// </summary>
    private async Task CleanUpAsync()
    {
        var destination = _transfer.Destination;
        if (destination.NodeType == NodeType.LTO)
        {
            if (DeviceCommunicationProvider.Instance.DemoModeActive)
            {
                AddBytesToDemoDriveInfo(destination.DriveInfo);
            }

            // The destination is indexed again so the manifest lists the tape's new contents. The
            // node is found by drive letter, and there is no manifest when no node or index root
            // is found.
            await destination.CreateIndexRootAsync();
            var ltoNode = CanEngineProvider.Instance.GetLtoNodeByDriveInfo(destination.DriveInfo);
            if (ltoNode?.IndexRoot != null)
            {
                var manifestPath = LogBuilderBase.EnsureValidFileName(LogBuilderBase.TransferLogDayFolder,
                    $"Canister Manifest - {ltoNode.VolumeLabel} - {DateTime.Now:yyyy-MM-dd} at {DateTime.Now:H.mm.ss}.txt");
                new ManifestLogBuilder(manifestPath, ltoNode).WriteReport(ltoNode.IndexRoot);
            }

            // A part that is not the last ejects its tape and returns, so the after-transfer
            // setting applies only to the last part or to a transfer that does not span.
            if (_transfer.Spanning && !_transfer.LastSpanningPart)
            {
                _transfer.CanisterTransferStatus = CanisterTransferStatus.SPANNING_EJECTING_TAPE;
                await destination.Eject();
                return;
            }
        }

        // After an archive the setting applies to the destination, after a retrieve to the source;
        // other transfer types do nothing here.
        if (_transfer.TransferType == TransferType.ARCHIVE)
        {
            await AfterTransferAsync(_transfer.TransferSettings.AfterArchive, destination);
        }
        else if (_transfer.TransferType == TransferType.RETRIEVE)
        {
            await AfterTransferAsync(_transfer.TransferSettings.AfterRetrieve, _transfer.Source);
        }
    }

    /// <summary>Ejects or unmounts the tape of the node when the setting says so.</summary>
    private static async Task AfterTransferAsync(string setting, TransferNode node)
    {
        // Any value other than "Eject" or "Unmount" leaves the tape as it is.
        switch (setting)
        {
            case "Eject":
                await node.Eject();
                break;
            case "Unmount":
                await node.Unmount();
                break;
        }
    }

    private void AddBytesToDemoDriveInfo(DriveInfo driveInfo)
    {
        var demoDriveInfoFile = Path.Combine(driveInfo.RootDirectory.FullName, "demodriveinfo.json");
        // Without the file on the tape root nothing is counted.
        if (!File.Exists(demoDriveInfoFile))
        {
            return;
        }

        var demoDriveInfo = JsonConvert.DeserializeObject<DemoDriveInfo>(File.ReadAllText(demoDriveInfoFile));
        // Adds the bytes written by this run of the engine.
        demoDriveInfo.AddBytes(_bytesWritten);
        File.WriteAllText(demoDriveInfoFile, JsonConvert.SerializeObject(demoDriveInfo));
    }

    /// <summary>How far the copy of one file got, and whether its last step read the source.</summary>
    private class CopyProgress
    {
        /// <summary>
        /// Set in CopyFile and read by HandleFile's catch to classify a failure.
        /// </summary>
        public bool OnSource { get; set; }
        public long BytesProcessed { get; set; }
    }

    /// <summary>
    /// Duplicate is true for skipped identical files, which are checked source against destination
    /// rather than against a copy-time hash.
    /// </summary>
    private record VerificationItem(IndexFile File, string SourcePath, string DestinationPath, bool Duplicate);
}
