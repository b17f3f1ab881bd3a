/*
 * Turns Command Automation requests into engine transfers and tape status files, working entirely
 * through the shared CanEngineProvider and SettingProvider singletons. Archive and retrieve each
 * check the licence and inputs, then resolve tapes by label or serial after waiting for them to
 * settle. They build disk nodes through DiskNodeFactory, then call SetSource and
 * SetDestinationNodes before CreateTransfers, which is given only the transfer type. Each public
 * method logs every failure and returns it as a result object instead of throwing, and catches any
 * exception at its top, including cancellation through the token. GetTapesAsync writes ready tapes
 * as indented JSON to tapes.json.
 */
using Indexing.Entities;
using FenleNex.Win.Canister.CanisterEngine.Entities;
using FenleNex.Win.Canister.CanisterEngine.Enums;
using FenleNex.Win.Canister.Utilities.CanisterSettings;
using System.Text.Json;
using FenleNex.Win.Canister.CanisterEngine.Interfaces;
using File = System.IO.File;

namespace FenleNex.Win.Canister.CanisterEngine.Services;

/// <summary>
/// Service for orchestrating transfer operations via Command Automation.
/// </summary>
public class TransferOrchestrationService : ITransferOrchestrationService
{
   /// <summary>
   /// Created on the first read of Instance and reused after that; the private constructor leaves
   /// Instance as the only way to obtain the service.
   /// </summary>
   private static TransferOrchestrationService? s_instance;
   
   public static TransferOrchestrationService Instance => s_instance ??= new TransferOrchestrationService();
   
   private TransferOrchestrationService() { }
   
   /// <summary>
   /// Matches the identifier against either the volume label or the drive serial, ignoring case. If
   /// several nodes match, the first one in LtoNodes order wins.
   /// </summary>
   private static LtoNode? FindTapeByIdentifier(string tapeIdentifier)
   {
      // Check if tapeIdentifier matches serial number or volume label
      return CanEngineProvider.Instance.LtoNodes.FirstOrDefault(node =>
         node.VolumeLabel.Equals(tapeIdentifier, StringComparison.OrdinalIgnoreCase) ||
         node.LtoDrive.Serial.Equals(tapeIdentifier, StringComparison.OrdinalIgnoreCase));
   }

   /// <summary>
   /// The node list is copied first, so the waits run over a fixed set. All nodes are awaited in
   /// parallel, so the total wait is about one timeout rather than one per tape. For example, three
   /// tapes with a 30s setting finish within roughly 30s, not 90s.
   /// </summary>
   private static async Task WaitForAllMountedTapesToSettleAsync(CancellationToken ct)
   {
      var mountedTapes = CanEngineProvider.Instance.LtoNodes.ToList();
      if (mountedTapes.Count == 0)
         return;

      int timeoutSeconds = SettingProvider.Instance.TapeSettleTimeoutSeconds;
      TimeSpan timeout = TimeSpan.FromSeconds(timeoutSeconds);

      await Task.WhenAll(mountedTapes.Select(node => WaitOrSkipAsync(node, timeout, timeoutSeconds, ct)));
   }

   /// <summary>
   /// The filter treats an OperationCanceledException that did not come from ct as the settle
   /// timeout: the tape is only logged and skipped, and the other waits go on. A real cancellation
   /// of ct passes through and faults the Task.WhenAll.
   /// </summary>
   private static async Task WaitOrSkipAsync(LtoNode node, TimeSpan timeout, int timeoutSeconds, CancellationToken ct)
   {
      try
      {
         await node.WaitUntilSettledAsync(timeout, ct);
      }
      catch (OperationCanceledException) when (!ct.IsCancellationRequested)
      {
         // An unlabelled tape is named by its drive serial in the warning.
         string tapeName = !string.IsNullOrEmpty(node.VolumeLabel) ? node.VolumeLabel : node.LtoDrive.Serial;
         Logger.Warn($"Skipping tape '{tapeName}': did not settle within {timeoutSeconds}s");
      }
   }

   /// <summary>
   /// A drive letter is required as well as IsQueueable, because archive destination paths are
   /// built from that letter.
   /// </summary>
   private static List<LtoNode> GetQueueableTapes()
   {
      return CanEngineProvider.Instance.LtoNodes
         .Where(node => node.IsQueueable && !string.IsNullOrEmpty(node.LtoDrive.AssignedDriveLetter))
         .ToList();
   }

   private static TapeLookupResult FindAndValidateTape(string tapeIdentifier)
   {
      LtoNode? tape = FindTapeByIdentifier(tapeIdentifier);
      if (tape == null) return TapeLookupResult.NotFound(tapeIdentifier);
      if (!tape.IsQueueable) return TapeLookupResult.NotQueueable(tapeIdentifier, tape.NodeStatus);
      return TapeLookupResult.Found(tape);
   }

   /// <summary>
   /// Unlike a plain lookup, this waits for the tape to settle before checking its status. A
   /// timeout becomes a Failed result carrying the message. Cancellation of ct is not caught here
   /// and reaches the public method's catch.
   /// </summary>
   private static async Task<TapeLookupResult> FindWaitAndValidateTapeAsync(string tapeIdentifier, CancellationToken ct)
   {
      LtoNode? tape = FindTapeByIdentifier(tapeIdentifier);
      if (tape == null) return TapeLookupResult.NotFound(tapeIdentifier);

      int timeoutSeconds = SettingProvider.Instance.TapeSettleTimeoutSeconds;
      TimeSpan timeout = TimeSpan.FromSeconds(timeoutSeconds);

      try
      {
         await tape.WaitUntilSettledAsync(timeout, ct);
      }
      catch (OperationCanceledException) when (!ct.IsCancellationRequested)
      {
         string message = $"Tape '{tapeIdentifier}' did not become ready within {timeoutSeconds}s";
         Logger.Error(message);
         return TapeLookupResult.Failed(message);
      }

      // Checked only after the wait, so the status is the settled one and not a transient state
      // seen during loading.
      if (!tape.IsQueueable) return TapeLookupResult.NotQueueable(tapeIdentifier, tape.NodeStatus);

      return TapeLookupResult.Found(tape);
   }

   /// <summary>
   /// Adds an archive transfer to Command Automation.
   /// </summary>
   public async Task<TransferOrchestrationResult> AddArchiveAsync(string[] sources, string? destinationTape, string? destinationFolder, CancellationToken ct = default)
   {
      try
      {
         // Sources may still be null at this point, because the log line comes before the source
         // check.
         string sourcesDescription = sources != null ? string.Join(", ", sources) : "none";
         Logger.Info($"Add archive via Command Automation - Sources: [{sourcesDescription}], Tape: {destinationTape ?? "default"}, Folder: {destinationFolder ?? "root"}");

         // Validate license using shared helper
         LicenseValidationResult licenseResult = LicenseValidationHelper.ValidateForArchive();
         // The licence is checked before the sources, so an unlicensed call reports the licence
         // error even when no sources were given.
         if (!licenseResult.IsValid)
         {
            Logger.Error("AddArchive failed: " + licenseResult.ErrorMessage);
            return TransferOrchestrationResult.Failed(licenseResult.ErrorMessage!);
         }

         // Validate sources
         if (sources == null || sources.Length == 0)
         {
            Logger.Error("AddArchive failed: No sources provided");
            return TransferOrchestrationResult.Failed("No sources provided");
         }

         // Create disk node from sources (multiple paths supported)
         DiskNodeCreationResult diskResult = DiskNodeFactory.CreateFromPaths(sources, mapNetworkDrives: true);
         
         if (!diskResult.Success)
         {
            Logger.Error($"AddArchive failed: {diskResult.ErrorMessage}");
            return TransferOrchestrationResult.Failed(diskResult.ErrorMessage);
         }

         // The node stands for all source paths together and becomes the engine's source before
         // indexing starts.
         DiskNode sourceDiskNode = diskResult.Node;

         // Set the source in CanEngineProvider
         CanEngineProvider.Instance.SetSource(sourceDiskNode);

         // Create index root for the source
         Logger.Info("Indexing source for archive...");
         // Indexing finishes before any tape is looked up or awaited, so a long index delays the
         // settle waits that follow.
         await sourceDiskNode.CreateIndexRootAsync();

         // Determine destination tapes - either specific tape or all mounted tapes
         List<LtoNode> destinationNodes = new();
         
         // A whitespace-only tape name counts as absent and selects every mounted tape.
         if (!string.IsNullOrWhiteSpace(destinationTape))
         {
            // Specific tape requested - wait for it to settle, then validate
            TapeLookupResult tapeResult = await FindWaitAndValidateTapeAsync(destinationTape, ct);
            if (!tapeResult.Success)
            {
               Logger.Error($"AddArchive failed: {tapeResult.ErrorMessage}");
               return TransferOrchestrationResult.Failed(tapeResult.ErrorMessage!);
            }
            
            destinationNodes.Add(tapeResult.Tape!);
         }
         else
         {
            // No specific tape - wait for all mounted tapes to settle, then use all
            await WaitForAllMountedTapesToSettleAsync(ct);
            // Tapes that timed out were only logged, so they appear here only if they already
            // count as queueable with a drive letter.
            destinationNodes = GetQueueableTapes();
            
            if (destinationNodes.Count == 0)
            {
               Logger.Error("AddArchive failed: No mounted tapes available");
               return TransferOrchestrationResult.Failed("No mounted tapes available");
            }
            
            Logger.Info($"Using all mounted tapes ({destinationNodes.Count}) as destinations");
         }

         // Set destination folder on all destination nodes if specified
         // The folder is relative to the tape root (e.g., "videos/2025")
         // We append it to the drive letter to create the full destination path
         if (!string.IsNullOrWhiteSpace(destinationFolder))
         {
            // Decodes percent escapes, switches to backslashes and strips leading separators. For
            // example, "%2Fvideos%2F2025" becomes "\videos\2025", then "videos\2025", and on drive
            // letter "E" the path "E:\videos\2025". Without the trim the result would hold a
            // doubled separator.
            string normalizedFolder = Uri.UnescapeDataString(destinationFolder).Replace('/', '\\').TrimStart('\\');
            foreach (LtoNode node in destinationNodes)
            {
               string targetPath = node.LtoDrive.AssignedDriveLetter + ":\\" + normalizedFolder;
               node.DestinationPath = targetPath;
               Logger.Info($"Set destination folder on {node.VolumeLabel}: {targetPath}");
            }
         }

         // Destinations are handed over only after their DestinationPath is set, so
         // CreateTransfers sees the final folders.
         CanEngineProvider.Instance.SetDestinationNodes(destinationNodes);

         // Create archive transfer(s)
         Logger.Info($"Creating archive transfer(s) to {destinationNodes.Count} destination(s)");
         // Only the type is passed; the source and destinations come from the engine state set
         // above.
         await CanEngineProvider.Instance.CreateTransfers(TransferType.ARCHIVE);

         Logger.Info($"Archive transfer(s) created and started successfully");
         // The count reported is the number of destination tapes.
         return TransferOrchestrationResult.Succeeded(destinationNodes.Count);
      }
      catch (Exception ex)
      {
         // Also catches OperationCanceledException from ct, so a cancelled call comes back as a
         // failed result rather than throwing.
         Logger.Error($"Add archive failed: {ex.Message}", ex);
         return TransferOrchestrationResult.Failed(ex.Message);
      }
   }

   /// <summary>
   /// Adds a retrieve transfer to Command Automation.
   /// </summary>
   public async Task<TransferOrchestrationResult> AddRetrieveAsync(string[] sources, string sourceTape, string destinationPath, CancellationToken ct = default)
   {
      try
      {
         string sourcesDescription = sources != null ? string.Join(", ", sources) : "none";
         // Null-safe formatting, because the required-value checks run after this log line.
         Logger.Info($"Add retrieve via Command Automation - Sources: [{sourcesDescription}], Tape: {sourceTape ?? "none"}, Destination: {destinationPath ?? "none"}");

         // Validate license
         LicenseValidationResult licenseResult = LicenseValidationHelper.ValidateForRetrieve();
         if (!licenseResult.IsValid)
         {
            Logger.Error("AddRetrieve failed: " + licenseResult.ErrorMessage);
            return TransferOrchestrationResult.Failed(licenseResult.ErrorMessage!);
         }

         // Validate source tape
         if (string.IsNullOrWhiteSpace(sourceTape))
         {
            Logger.Error("AddRetrieve failed: Source tape is required");
            return TransferOrchestrationResult.Failed("Source tape is required");
         }

         // Validate destination path
         if (string.IsNullOrWhiteSpace(destinationPath))
         {
            Logger.Error("AddRetrieve failed: Destination path is required");
            return TransferOrchestrationResult.Failed("Destination path is required");
         }

         // Unlike the archive folder, leading separators are kept, since this is a full path. For
         // example, "C:/restore/job" becomes "C:\restore\job".
         string normalizedDestinationPath = Uri.UnescapeDataString(destinationPath).Replace('/', '\\');

         // Ensure destination directory exists
         if (!Directory.Exists(normalizedDestinationPath))
         {
            // The directory is created before the tape is looked up, so it can remain even when
            // the tape lookup then fails. Creation errors return a failure that includes the
            // system message.
            try
            {
               Directory.CreateDirectory(normalizedDestinationPath);
               Logger.Info($"Created destination directory: {normalizedDestinationPath}");
            }
            catch (Exception dirEx)
            {
               Logger.Error($"AddRetrieve failed: Could not create destination directory '{normalizedDestinationPath}': {dirEx.Message}");
               return TransferOrchestrationResult.Failed($"Could not create destination directory '{normalizedDestinationPath}': {dirEx.Message}");
            }
         }

         // Find and validate source tape - wait for it to settle first
         TapeLookupResult tapeResult = await FindWaitAndValidateTapeAsync(sourceTape, ct);
         if (!tapeResult.Success)
         {
            Logger.Error($"AddRetrieve failed: {tapeResult.ErrorMessage}");
            return TransferOrchestrationResult.Failed(tapeResult.ErrorMessage!);
         }

         LtoNode sourceLtoNode = tapeResult.Tape!;

         // Handle selective restore if sources are specified
         Indexing.Entities.SelectionMarkingResult? selectionResult = null;
         // With no sources the whole tape is retrieved and selectionResult stays null.
         if (sources != null && sources.Length > 0)
         {
            // Selective restore needs the tape's IndexRoot to be a TapeIndex; any other index type
            // fails the request.
            if (sourceLtoNode.IndexRoot is not Indexing.Entities.TapeIndex tapeIndex)
            {
               Logger.Error("AddRetrieve failed: Tape index not available");
               return TransferOrchestrationResult.Failed("Tape index not available");
            }

            // Marks the matching entries in the tape's index; the engine source set below is this
            // same node with its marked index.
            selectionResult = await tapeIndex.MarkItemsForSelectionAsync(sources);

            // It fails only when nothing matched; partial matches go ahead with a warning.
            if (!selectionResult.HasFoundItems)
            {
               Logger.Error($"AddRetrieve failed: None of the specified sources were found on tape '{sourceTape}'");
               return TransferOrchestrationResult.Failed($"None of the specified sources were found on tape '{sourceTape}'");
            }

            // Paths that were not found are later removed from the source description with Except,
            // which also drops repeated entries. For example, sources a, b, a with b missing gives
            // "a".
            if (selectionResult.HasNotFoundPaths)
            {
               Logger.Warn($"Some sources not found on tape: {string.Join(", ", selectionResult.NotFoundPaths)}");
            }

            // Update the source description to reflect actual selection
            sourceLtoNode.SourceDescription = string.Join(", ", sources.Except(selectionResult.NotFoundPaths));
            Logger.Info($"Retrieving {selectionResult.FoundCount} selected item(s) from tape: {sourceLtoNode.SourceDescription}");
         }
         else
         {
            Logger.Info($"Retrieving entire tape contents");
         }

         // The source is set only after selection marking, so a failed selection leaves the engine
         // source unchanged.
         CanEngineProvider.Instance.SetSource(sourceLtoNode);

         // Create disk node for destination
         DiskNodeCreationResult diskResult = DiskNodeFactory.CreateFromPaths([normalizedDestinationPath], mapNetworkDrives: true);
         
         // The destination is a single path, so any failure here concerns only that path.
         if (!diskResult.Success)
         {
            Logger.Error($"AddRetrieve failed: {diskResult.ErrorMessage}");
            return TransferOrchestrationResult.Failed(diskResult.ErrorMessage);
         }

         DiskNode destinationNode = diskResult.Node;

         // Create index root for the destination
         Logger.Info("Indexing destination for retrieve...");
         await destinationNode.CreateIndexRootAsync();

         // Typed as INode so a disk node can fill the destination list that takes tape nodes in
         // archives.
         List<INode> destinationNodes = new() { destinationNode };
         CanEngineProvider.Instance.SetDestinationNodes(destinationNodes);

         // Create retrieve transfer
         Logger.Info($"Creating retrieve transfer from {sourceLtoNode.VolumeLabel} to {normalizedDestinationPath}");
         await CanEngineProvider.Instance.CreateTransfers(TransferType.RETRIEVE);

         Logger.Info($"Retrieve transfer created and started successfully");
         // Built directly rather than through Succeeded so the selection result, or null for a
         // full-tape retrieve, reaches the caller.
         return new TransferOrchestrationResult { Success = true, TransfersCreated = 1, SelectionResult = selectionResult };
      }
      catch (Exception ex)
      {
         Logger.Error($"Add retrieve failed: {ex.Message}", ex);
         return TransferOrchestrationResult.Failed(ex.Message);
      }
   }

   /// <summary>
   /// Queries mounted and loaded tapes for status checking.
   /// </summary>
   public async Task<TapeQueryResult> GetTapesAsync(string? outputPath = null, CancellationToken ct = default)
   {
      try
      {
         Logger.Info($"Get tapes via Command Automation - OutputPath: {outputPath ?? "default (AppData)"}");

         // Get all mounted and loaded tapes
         List<LtoNode> tapes = GetMountedAndLoadedTapes();
         // All listed tapes have DriveInfo set, so the 0 fallbacks for capacity and free space
         // below are never used for them.
         Logger.Info($"Found {tapes.Count} mounted and loaded tape(s)");

         // Convert LtoNodes to TapeInfo for serialization
         List<TapeInfo> tapeInfos = tapes.Select(node => new TapeInfo
         {
             Name = node.VolumeLabel,
             Serial = node.LtoDrive.Serial,
             DriveLetter = node.LtoDrive.AssignedDriveLetter,
             Status = node.NodeStatus.ToString(),
             TotalCapacityBytes = node.DriveInfo?.TotalSize ?? 0,
             FreeBytes = node.DriveInfo?.AvailableFreeSpace ?? 0
         }).ToList();

         // Determine output path - use provided path or default to CanisterApplicationDataFolder
         string effectiveOutputPath;
         // A given path is percent-decoded with separators normalised. Otherwise the application
         // data folder from settings is used.
         if (!string.IsNullOrWhiteSpace(outputPath))
         {
             // Decode percent encoding and normalize path separators
             effectiveOutputPath = Uri.UnescapeDataString(outputPath).Replace('/', '\\');
         }
         else
         {
             effectiveOutputPath = SettingProvider.Instance.CanisterApplicationDataFolder;
         }

         // Ensure directory exists
         if (!Directory.Exists(effectiveOutputPath))
         {
            try
            {
               Directory.CreateDirectory(effectiveOutputPath);
               Logger.Info($"Created output directory: {effectiveOutputPath}");
            }
            catch (Exception dirEx)
            {
               Logger.Error($"GetTapes failed: Could not create output directory '{effectiveOutputPath}': {dirEx.Message}");
               return TapeQueryResult.Failed($"Could not create output directory '{effectiveOutputPath}': {dirEx.Message}");
            }
         }

         // Write tape information to JSON file
         string outputFilePath = Path.Combine(effectiveOutputPath, "tapes.json");
         // Each call replaces any existing tapes.json in that folder with the current list,
         // including an empty array when no tape is ready.
         string json = JsonSerializer.Serialize(tapeInfos, new JsonSerializerOptions { WriteIndented = true });
         // The token applies only to the write; cancellation there is caught below and returned as
         // a failed result.
         await File.WriteAllTextAsync(outputFilePath, json, ct);
         Logger.Info($"Wrote tape information to: {outputFilePath}");

         return TapeQueryResult.Succeeded(outputFilePath, tapeInfos);
      }
      catch (Exception ex)
      {
         Logger.Error($"Get tapes failed: {ex.Message}", ex);
         return TapeQueryResult.Failed(ex.Message);
      }
   }

   /// <summary>
   /// Requires a drive letter and a ready DriveInfo. Unlike GetQueueableTapes it does not check
   /// IsQueueable, so busy tapes still appear in the status file.
   /// </summary>
   private static List<LtoNode> GetMountedAndLoadedTapes()
   {
      List<LtoNode> tapes = new();

      foreach (LtoNode node in CanEngineProvider.Instance.LtoNodes)
      {
         // Check if the tape is mounted (has an assigned drive letter and is ready)
         if (!string.IsNullOrEmpty(node.LtoDrive.AssignedDriveLetter) && 
             node.DriveInfo != null && 
             node.DriveInfo.IsReady)
         {
            tapes.Add(node);
         }
      }

      return tapes;
   }

   /// <summary>
   /// The logger is named after the declaring type, found through reflection when the class is
   /// initialised.
   /// </summary>
   private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType);
}
