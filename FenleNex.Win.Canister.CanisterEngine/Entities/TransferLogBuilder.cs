using System;
using System.IO;
using System.Linq;
using System.Text;

using Indexing.Entities;

using FenleNex.Win.Canister.CanisterEngine.Entities;
using FenleNex.Win.Canister.CanisterEngine.Enums;
using FenleNex.Win.Canister.CanisterEngine.Interfaces;
using FenleNex.Win.Canister.Utilities.CanisterSettings;
using FenleNex.Win.SharedDependencies.StorageBrowser.Entities;
using FenleNex.Win.SharedDependencies.Utilities.Formatting;
using FenleNex.Win.SharedDependencies.Utilities.Settings;
using FenleNex.Win.SharedDependencies.Utilities;
using FenleNex.Win.SharedDependencies.Utilities.FileSystem;

namespace FenleNex.Win.Canister.CanisterEngine.Entities;

internal class TransferLogBuilder(FenleNex.Win.SharedDependencies.LicenseController.License.Types.LicenseState licenseState, ITransfer transfer,
    SourceNode source, DestinationNode destination)
    : LogBuilderBase
{
    protected bool _trial = (licenseState == FenleNex.Win.SharedDependencies.LicenseController.License.Types.LicenseState.TRIAL || licenseState == FenleNex.Win.SharedDependencies.LicenseController.License.Types.LicenseState.DEMO);
    private const string TRIAL_HASH_PREFIX = "TRIAL-";

    protected FenleNex.Win.Canister.CanisterEngine.Interfaces.ITransfer _transfer = transfer;
    protected SourceNode _source = source;
    protected DestinationNode _destination = destination;
    // strip drive letter, as the final destination of a migrate uses the drive letter of the source, while later arvhies (spanning parts) use the destination's drive letter
    protected string _finalDestinationRoot = transfer.TransferType == TransferType.MIGRATE
        ? transfer.FinalDestinationRoot.Substring(2)
        : transfer.FinalDestinationRoot;
    private const int LEFTCOLUMNWIDTH = 25;

    private Indexing.Entities.ICanisterIndexRoot? _indexRoot;
    private int _writeCounter;
    private bool _reportHashes = transfer.TransferSettings.HashType != HashTypeEnum.NONE;
    private bool _verifyDuplicates = transfer.TransferSettings.VerifyDuplicates;

    public override string WriteReport(Indexing.Entities.ICanisterIndexRoot indexRoot)
    {
        _indexRoot = indexRoot;
        _writeCounter = 0;

        var sourceDescription = _source.SourceDescription;
        var destinationDescription = _destination.DestinationRoot + (string.IsNullOrEmpty(_destination.DestinationFolder) ? "" : @"\" + _destination.DestinationFolder);

        var transferlog = $"Canister Log - {sourceDescription} - {destinationDescription}";
        var logPath = EnsureValidFileName(TransferLogDayFolder, BuildFileName(transferlog, ".txt"));

        Logger.DebugFormat("Writing report " + logPath);

        try // start catch exceptions to ensure logfile creation
        {
            FileFolderHelper.CreateFolderIfNotExists(TransferLogDayFolder);
            using StreamWriter writer = new(logPath);

            bool containsFailedItems = _indexRoot.GetIterator().TraverseFilesFilter(file => file.OperationResult is FileOperationFailure && file.SpanningPart == _transfer.SpanningPart).Any();

            BuildHeader(writer, containsFailedItems);

            if (containsFailedItems)
            {
                WriteFailedFiles(writer);
            }

            WriteSuccessfulFiles(writer);
            WriteFilteredOutFiles(writer);
            WriteSkippedFiles(writer);
        }
        catch (Exception e)
        {
            Logger.Error($"Exception occurred in WriteReport, Message: {e.Message}");
        }

        return logPath;
    }


    private void WriteFailedFiles(StreamWriter fileStreamWriter)
    {
        fileStreamWriter.WriteLine("-- Failed items --");
        int failedIndex = 1;

        foreach (var file in _indexRoot!.GetIterator().TraverseFilesFilter(file => file.OperationResult is FileOperationFailure && file.SpanningPart == _transfer.SpanningPart))
        {
            _writeCounter++;

            FileOperationFailure failureResult = file.OperationResult as FileOperationFailure;

            fileStreamWriter.WriteLine(FormatString($"#{failedIndex++}:", failureResult.FileName));

            var relativePath = file.RelativePath;
            string? path = relativePath.Contains('\\') ?
                Path.Combine(_finalDestinationRoot, relativePath.Substring(0, relativePath.LastIndexOf('\\'))) : _finalDestinationRoot;
            fileStreamWriter.WriteLine(FormatString("Path:", path));
            fileStreamWriter.WriteLine(FormatString("Copied:", $"{ByteFormatting.FormatAsExplorerFileSize(failureResult.BytesProcessed)} / {ByteFormatting.FormatAsExplorerFileSize(failureResult.FileSize)}"));

            fileStreamWriter.WriteLine(FormatString("Error:", $"{failureResult.ErrorMessage}"));

            if (_reportHashes)
            {
                fileStreamWriter.WriteLine(FormatString("Checkpoint hash:", GetFormattedHash(failureResult.CheckPointHash)));
                fileStreamWriter.WriteLine(FormatString("Source hash:", GetFormattedHash(failureResult.SourceHash)));
                fileStreamWriter.WriteLine(FormatString("Destination hash:", GetFormattedHash(failureResult.DestinationHash)));
            }
            fileStreamWriter.WriteLine();

            if (_writeCounter % SettingProvider.LOG_ENUMERATION_STEP == 0)
            {
                Logger.Info($"Transfer Log - Processed {_writeCounter} files");
            }
        }
    }

    private void WriteSuccessfulFiles(StreamWriter fileStreamWriter)
    {
        int archiveIndex = 1;

        foreach (var file in _indexRoot!.GetIterator().TraverseFilesFilter(file => file.OperationResult is FileOperationSuccess && file.SpanningPart == _transfer.SpanningPart))
        {
            _writeCounter++;

            if (archiveIndex == 1)
            {
                fileStreamWriter.WriteLine("-- Transferred items --");
            }
            fileStreamWriter.WriteLine(FormatString($"#{archiveIndex++}:", file.Name));

            var relativePath = file.RelativePath;
            string? path = relativePath.Contains('\\') ? Path.Combine(_finalDestinationRoot, relativePath.Substring(0, relativePath.LastIndexOf('\\'))) : _finalDestinationRoot;
            fileStreamWriter.WriteLine(FormatString("Path:", path));
            fileStreamWriter.WriteLine(FormatString("Size:", $"{ByteFormatting.FormatAsExplorerFileSize(file.FileInformation.Size)} ({file.FileInformation.Size} Bytes)"));

            if (_reportHashes)
            {
                fileStreamWriter.WriteLine(FormatString("Checkpoint hash:", file.Hashes.TryGetValue(HashOrigin.CopyReadHash, out HashValue cvalue) ? GetFormattedHash(cvalue.Hash) : string.Empty));
                fileStreamWriter.WriteLine(FormatString("Source hash:", file.Hashes.TryGetValue(HashOrigin.VerificationSourceHash, out HashValue svalue) ? GetFormattedHash(svalue.Hash) : string.Empty));
                fileStreamWriter.WriteLine(FormatString("Destination hash:", file.Hashes.TryGetValue(HashOrigin.VerificationDestinationHash, out HashValue dvalue) ? GetFormattedHash(dvalue.Hash) : string.Empty));
            }

            fileStreamWriter.WriteLine();  // write a whitespace between items

            if (_writeCounter % SettingProvider.LOG_ENUMERATION_STEP == 0)
            {
                Logger.Info($"Transfer Log - Processed {_writeCounter} files");
            }
        }
    }

    private void WriteSkippedFiles(StreamWriter fileStreamWriter)
    {
        int skippedIndex = 1;
        foreach (var file in _indexRoot!.GetIterator().TraverseFilesFilter(file => file.OperationResult is FileOperationSkipped && file.SpanningPart == _transfer.SpanningPart))
        {
            _writeCounter++;

            if (skippedIndex == 1)
            {
                if (_reportHashes && _verifyDuplicates)
                {
                    fileStreamWriter.WriteLine("-- Duplicate items verified (already on destination) --");
                }
                else
                {
                    fileStreamWriter.WriteLine("-- Skipped items (already on destination) --");
                }
            }

            fileStreamWriter.WriteLine(FormatString($"#{skippedIndex++}:", file.Name));

            var relativePath = file.RelativePath;
            string? path = relativePath.Contains('\\')
                ? Path.Combine(_finalDestinationRoot, relativePath.Substring(0, relativePath.LastIndexOf('\\')))
                : _finalDestinationRoot;

            fileStreamWriter.WriteLine(FormatString("Path:", path));
            fileStreamWriter.WriteLine(FormatString("Size:",
                $"{ByteFormatting.FormatAsExplorerFileSize(file.FileInformation.Size)} ({file.FileInformation.Size} Bytes)"));

            if (_reportHashes && _verifyDuplicates)
            {
                fileStreamWriter.WriteLine(FormatString("Source hash:", file.Hashes.TryGetValue(HashOrigin.VerificationSourceHash, out HashValue svalue) ? GetFormattedHash(svalue.Hash) : string.Empty));
                fileStreamWriter.WriteLine(FormatString("Destination hash:", file.Hashes.TryGetValue(HashOrigin.VerificationDestinationHash, out HashValue dvalue) ? GetFormattedHash(dvalue.Hash) : string.Empty));
            }

            fileStreamWriter.WriteLine();  // write a whitespace between items

            if (_writeCounter % SettingProvider.LOG_ENUMERATION_STEP == 0)
            {
                Logger.Info($"Transfer Log - Processed {_writeCounter} files");
            }
        }
    }

    private void WriteFilteredOutFiles(StreamWriter fileStreamWriter)
    {
        int filteredIndex = 1;

        foreach (var file in _indexRoot!.GetIterator().TraverseFilesFilter(file => file.OperationResult is FileOperationFilteredOut && file.SpanningPart == _transfer.SpanningPart))
        {
            _writeCounter++;

            if (filteredIndex == 1)
            {
                fileStreamWriter.WriteLine("-- Filtered out items (due to settings) --");
            }
            fileStreamWriter.WriteLine(FormatString($"#{filteredIndex++}:", file.Name));

            fileStreamWriter.WriteLine(FormatString("Size:", $"{ByteFormatting.FormatAsExplorerFileSize(file.FileInformation.Size)} ({file.FileInformation.Size} Bytes)"));

            fileStreamWriter.WriteLine();  // write a whitespace between items

            if (_writeCounter % SettingProvider.LOG_ENUMERATION_STEP == 0)
            {
                Logger.Info($"Transfer Log - Processed {_writeCounter} files");
            }
        }
    }

    private string FormatString(string textLeft, string textRight, int width = LEFTCOLUMNWIDTH)
    {
        return textLeft.PadRight(width) + textRight;
    }

    private void BuildHeader(StreamWriter fileStreamWriter, bool containsFailedItems)
    {
        fileStreamWriter.WriteLine(FormatString("Canister:", VersionInfo));
        fileStreamWriter.WriteLine(FormatString("OS:", OS));
        fileStreamWriter.WriteLine(FormatString("User:", User));
        fileStreamWriter.WriteLine(FormatString("LTFS:", Ltfs));
        fileStreamWriter.WriteLine();

        if (_trial)
        {
            fileStreamWriter.WriteLine("---------------------------------------------------------------");
            fileStreamWriter.WriteLine();
            fileStreamWriter.WriteLine("Created with a Canister trial license - for demo purposes only!");
            fileStreamWriter.WriteLine();
            fileStreamWriter.WriteLine("---------------------------------------------------------------");
        }

        fileStreamWriter.WriteLine();

        fileStreamWriter.WriteLine(FormatString("Source:", $"{_source.SourceDescription}"));
        fileStreamWriter.WriteLine(FormatString("Destination:", _destination.DestinationRoot + (string.IsNullOrEmpty(_destination.DestinationFolder) ? "" : @"\" + _destination.DestinationFolder)));
        fileStreamWriter.WriteLine();

        fileStreamWriter.WriteLine(FormatString("Started:", $"{_transfer.Started.ToLocalTime()}"));
        fileStreamWriter.WriteLine(FormatString("Finished:", $"{_transfer.Finished.ToLocalTime()}"));
        fileStreamWriter.WriteLine(FormatString("Duration:", _transfer.Duration.ToFormattedString() + " "));
        fileStreamWriter.WriteLine();

        fileStreamWriter.WriteLine(FormatString("Tape Name:", $"{_transfer.TapeName}"));
        fileStreamWriter.WriteLine();

        int filteredOutFiles = 0;
        long filteredOutFilesSize = 0;
        int duplicateFiles = 0;
        long duplicateFilesSize = 0;

        foreach (var filteredOutfile in _indexRoot!.GetIterator().TraverseFilesFilter(file => file.OperationResult is FileOperationFilteredOut && file.SpanningPart == _transfer.SpanningPart))
        {
            filteredOutFiles++;
            filteredOutFilesSize += filteredOutfile.FileInformation.Size;
        }

        foreach (var duplicatedFile in _indexRoot!.GetIterator().TraverseFilesFilter(file => file.OperationResult is FileOperationSkipped && file.SpanningPart == _transfer.SpanningPart))
        {
            duplicateFiles++;
            duplicateFilesSize += duplicatedFile.FileInformation.Size;
        }

        if (filteredOutFiles > 0)
        {
            fileStreamWriter.WriteLine(FormatString("Filtered Out:", $"{filteredOutFiles}"));
            fileStreamWriter.WriteLine(FormatString("Filtered Out Size:", $"{ByteFormatting.FormatAsExplorerFileSize(filteredOutFilesSize)} ({filteredOutFilesSize} Bytes)"));
            fileStreamWriter.WriteLine();
        }

        if (duplicateFiles > 0)
        {
            fileStreamWriter.WriteLine(FormatString("Duplicates Found:", $"{duplicateFiles}"));
            fileStreamWriter.WriteLine(FormatString("Duplicates Size:", $"{ByteFormatting.FormatAsExplorerFileSize(duplicateFilesSize)} ({duplicateFilesSize} Bytes)"));
            fileStreamWriter.WriteLine();
        }

        if (_transfer.Spanning)
        {
            fileStreamWriter.WriteLine(FormatString("Spanning Part:", $"{_transfer.SpanningPart}"));
            if (_transfer.SpanningParts.Count > 1)
            {
                foreach (var (part, tapeName) in _transfer.SpanningParts)
                {
                    if (part == _transfer.SpanningParts.Count)
                    {
                        break;
                    }
                    if (part == 1)
                    {
                        fileStreamWriter.WriteLine(FormatString("Previous Parts:", $"{part} - {tapeName}"));
                    }
                    else
                    {
                        fileStreamWriter.WriteLine(FormatString("", $"{part} - {tapeName}"));
                    }
                }
            }
            fileStreamWriter.WriteLine();
        }

        fileStreamWriter.WriteLine(FormatString("Items Selected:", $"{_indexRoot!.Items}"));
        string stringCopyResult = _transfer.TransferType switch
        {
            TransferType.ARCHIVE => "Items Archived:",
            TransferType.MIGRATE => "Items Migrated:",
            _ => "Items Retrieved:",
        };
        fileStreamWriter.WriteLine(FormatString(stringCopyResult, $"{_transfer.CopyCounter}"));
        fileStreamWriter.WriteLine(FormatString("Items Remaining:", $"{_indexRoot.Items - _transfer.CopyCounter - _transfer.FilteredCounter - _transfer.DuplicateCounter}"));
        fileStreamWriter.WriteLine();

        long sizeWithoutDuplicates = _indexRoot!.Size - duplicateFilesSize;
        fileStreamWriter.WriteLine(FormatString("Total Size:", $"{ByteFormatting.FormatAsExplorerFileSize(sizeWithoutDuplicates)} ({sizeWithoutDuplicates} Bytes)"));
        fileStreamWriter.WriteLine(FormatString("Verification:", $"{RegistrySettings.Instance.GetValue<string>("Verification") ?? ""}"));

        fileStreamWriter.WriteLine();

        // log results
        string? errorDescription = null;

        string stringStatus;

        if (_transfer.Canceled)
        {
            stringStatus = "Canceled";
        }
        else if (_transfer.FatalException)
        {
            stringStatus = "Failed";
            if (!string.IsNullOrEmpty(_transfer.ErrorDescription))
            {
                errorDescription = _transfer.ErrorDescription;
            }
        }
        else
        {
            stringStatus = containsFailedItems ? "Warnings" : "Success";
        }

        fileStreamWriter.WriteLine(FormatString("Status:", $"{stringStatus}"));

        if (!string.IsNullOrEmpty(errorDescription))
        {
            fileStreamWriter.WriteLine(FormatString("Reason:", $"{errorDescription}"));
        }
        fileStreamWriter.WriteLine();
    }

    private string BuildHeader(string headerToBuild)
    {
        StringBuilder stringBuilder = new();
        stringBuilder.AppendLine();
        stringBuilder.AppendLine($"{headerToBuild}");
        return stringBuilder.ToString();
    }

    private string? GetFormattedHash(string? hash)
    {
        // When using a Trial License, replace the start of the hash string with "TRIAL-", in order to produce a different hash string that is still unique to each source data evaluated
        if (_trial && !string.IsNullOrEmpty(hash))
        {
            return string.Concat(TRIAL_HASH_PREFIX, hash.AsSpan(TRIAL_HASH_PREFIX.Length));
        }

        return hash;
    }
}
