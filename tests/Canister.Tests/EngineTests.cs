/*
 * Runs the transfer engine end to end on disk folders and on tapes, which are folders reached
 * through symbolic links named by drive letter. Every LTFS command goes to FakeCliTool, which
 * records it. The static constructor first sets LtfsPath, then installs Cli, and only then starts
 * TestEngine, which starts the engine with no drives listed and stops it following drive changes.
 * Transfers either go through CanEngineProvider and are polled to their end, or are built directly
 * so that a progress Hook can act in the middle of the copy. Settings are written through
 * RegistrySettings and set back to null in finally, because every test in the run shares the one
 * settings file.
 */
using System.Collections.Specialized;
using System.IO.Hashing;
using System.Text;
using FenleNex.Win.Canister.CanisterEngine;
using FenleNex.Win.Canister.CanisterEngine.Entities;
using FenleNex.Win.Canister.CanisterEngine.Entities.Filter;
using FenleNex.Win.Canister.CanisterEngine.Enums;
using FenleNex.Win.Canister.CanisterEngine.Interfaces;
using FenleNex.Win.Canister.CanisterEngine.Services;
using FenleNex.Win.Canister.HardwareInterface;
using FenleNex.Win.Canister.HardwareInterface.Entities;
using FenleNex.Win.Canister.HardwareInterface.Enums;
using FenleNex.Win.SharedDependencies.StorageBrowser.FileSystemInfo;
using FenleNex.Win.SharedDependencies.Utilities.Settings;
using Indexing.Entities;
using Xunit;

namespace Canister.Tests;

public class EngineTests
{
    /// <summary>
    /// One tool for the whole class, so Calls keeps growing across tests and is only searched with
    /// Contains.
    /// </summary>
    private static readonly FakeCliTool Cli = new();

    static EngineTests()
    {
        // LTFS counts as installed and answers through the fake tool; no drive is listed.
        RegistrySettings.Instance.SetValue("LtfsPath", TestAppData.NewFolder());
        // With demo mode off, the hardware layer sends its LTFS commands to Cli.
        DeviceCommunicationProvider.Instance.DemoModeActive = false;
        DeviceCommunicationProvider.Instance.CliTool = Cli;

        // TestEngine has to start after LtfsPath is set, because it reads that value once while
        // starting.
        _ = TestEngine.Instance;
    }

    [Fact]
    public async Task ArchiveCopiesAndVerifiesLogsHashesFiltersAndSkipsDuplicatesOnTheNextRun()
    {
        // c.tmp exists only so that the .tmp exclusion filter has something to drop.
        var source = MakeFolder(("a.txt", "alpha"), ("b.txt", "bravo"), ("c.tmp", "scratch"));
        var destination = TestAppData.NewFolder();
        // With XXHash verification on, the log carries each file's hash, computed as in XxHash
        // below.
        RegistrySettings.Instance.SetValue("Verification", "XXHash");
        RegistrySettings.Instance.SetValue("FilterRules", ".tmp".ToFilterRules(FileFilterType.EXCLUDE).FilterRulesToJson());
        try
        {
            var first = await ArchiveThroughEngineAsync(FilesIn(source), destination);
            Assert.Equal(CanisterTransferStatus.SUCCEEDED, first.CanisterTransferStatus);
            Assert.Equal("alpha", File.ReadAllText(Path.Combine(destination, "a.txt")));
            Assert.False(File.Exists(Path.Combine(destination, "c.tmp")));
            var log = File.ReadAllText(first.TransferLogFile);
            Assert.Contains(XxHash("alpha"), log);
            Assert.Contains(XxHash("bravo"), log);
            Assert.Contains("-- Filtered out items (due to settings) --", log);
            Assert.Contains(StatusLine("Success"), log);

            File.WriteAllText(Path.Combine(source, "d.txt"), "delta");
            var second = await ArchiveThroughEngineAsync(FilesIn(source), destination);
            // d.txt is the one new copy, a.txt and b.txt are already at the destination (2
            // duplicates), and c.tmp is filtered again (1).
            Assert.Equal((1, 2, 1), (second.CopyCounter, second.DuplicateCounter, second.FilteredCounter));
            Assert.Equal("delta", File.ReadAllText(Path.Combine(destination, "d.txt")));
            Assert.Contains("-- Skipped items (already on destination) --", File.ReadAllText(second.TransferLogFile));
        }
        finally
        {
            // Writing null stores a JSON null, which GetValue reads back as null, so later tests
            // see these settings as unset.
            RegistrySettings.Instance.SetValue<string>("Verification", null);
            RegistrySettings.Instance.SetValue<string>("FilterRules", null);
        }
    }

    [Fact]
    public async Task FileChangedBetweenCopyAndVerificationFailsAndEndsWithWarnings()
    {
        var source = MakeFolder(("a.txt", "alpha"));
        var transfer = await NewTransferAsync(TestAppData.NewFolder(), TransferType.ARCHIVE, FilesIn(source));
        // The Hook runs on the reporting thread, so the source changes after its bytes are copied
        // but before verification reads it again. "ALPHA" has the same length as "alpha", so only
        // the hash can catch the change.
        transfer.WriteProgress = new Hook(_ => File.WriteAllText(Path.Combine(source, "a.txt"), "ALPHA"));

        await transfer.ExecuteAsync();

        Assert.Equal(CanisterTransferStatus.COMPLETED_WITH_WARNINGS, transfer.CanisterTransferStatus);
        // A failed file counts as no copy, and the transfer ends with warnings rather than
        // failing.
        Assert.Equal(0, transfer.CopyCounter);
        var log = File.ReadAllText(transfer.TransferLogFile);
        Assert.Contains("-- Failed items --", log);
        Assert.Contains("The source file changed after it was copied.", log);
        Assert.Contains(StatusLine("Warnings"), log);
    }

    [Fact]
    public async Task RetrieveOfASelectionOnATapeBringsOnlyTheSelectedFiles()
    {
        // MountedTapeAsync makes its links in the working folder, so each test gets a fresh one,
        // and the old folder is put back in finally.
        var workingFolder = Environment.CurrentDirectory;
        Environment.CurrentDirectory = TestAppData.NewFolder();
        try
        {
            var tape = await MountedTapeAsync("E", ("a.txt", "alpha"), ("b.txt", "bravo"), ("c.txt", "charlie"));
            // b.txt is left unmarked, so it must not reach the destination.
            await ((TapeIndex)tape.IndexRoot).MarkItemsForSelectionAsync(new[] { "a.txt", "c.txt" });
            var destination = TestAppData.NewFolder();

            var transfer = await TransferThroughEngineAsync(tape, await IndexedDiskNodeAsync(destination), TransferType.RETRIEVE);

            Assert.Equal(CanisterTransferStatus.SUCCEEDED, transfer.CanisterTransferStatus);
            var arrived = Directory.GetFiles(destination, "*", SearchOption.AllDirectories).Select(Path.GetFileName);
            // The file names are sorted because Directory.GetFiles returns them in no set order.
            Assert.Equal(new[] { "a.txt", "c.txt" }, arrived.Order());

            // A selection that does not fit on the destination is not retrieved at all.
            RegistrySettings.Instance.SetValue("ForcedSpanningMaximumTapeSize", "1");
            var full = TestAppData.NewFolder();
            // With the forced maximum at 1, usable free space comes out as 0, as the capacity test
            // shows, so the retrieve ends CANCELED before it writes anything.
            var refused = await TransferThroughEngineAsync(tape, await IndexedDiskNodeAsync(full), TransferType.RETRIEVE);
            Assert.Equal(CanisterTransferStatus.CANCELED, refused.CanisterTransferStatus);
            Assert.Empty(Directory.GetFiles(full, "*", SearchOption.AllDirectories));
        }
        finally
        {
            Environment.CurrentDirectory = workingFolder;
            RegistrySettings.Instance.SetValue<string>("ForcedSpanningMaximumTapeSize", null);
        }
    }

    [Fact]
    public async Task MigrateCopiesATapeOntoAnotherAndVerifiesIt()
    {
        var workingFolder = Environment.CurrentDirectory;
        Environment.CurrentDirectory = TestAppData.NewFolder();
        try
        {
            var source = await MountedTapeAsync("E", ("a.txt", "alpha"), ("b.txt", "bravo"));
            // F has no files, so anything that appears under it comes from the migration.
            var destination = await MountedTapeAsync("F");

            var transfer = await TransferThroughEngineAsync(source, destination, TransferType.MIGRATE);

            Assert.Equal(CanisterTransferStatus.SUCCEEDED, transfer.CanisterTransferStatus);
            // The relative path F resolves through the link in the working folder.
            Assert.Equal(new[] { "alpha", "bravo" }, Directory.GetFiles("F", "*", SearchOption.AllDirectories).Order().Select(File.ReadAllText));
            // Every file must have been verified on both tapes with matching hashes.
            Assert.All(transfer.IndexRoot.GetIterator().TraverseFiles(), file => Assert.Equal(
                file.Hashes[HashOrigin.VerificationSourceHash].Hash, file.Hashes[HashOrigin.VerificationDestinationHash].Hash));
        }
        finally
        {
            Environment.CurrentDirectory = workingFolder;
        }
    }

    [Fact]
    public async Task CancelDuringATransferEndsItCanceled()
    {
        var source = MakeFolder(("a.txt", "alpha"));
        var destination = TestAppData.NewFolder();
        var transfer = await NewTransferAsync(destination, TransferType.ARCHIVE, FilesIn(source));
        // Cancel runs inside the first progress report, so the copy is stopped while it is still
        // under way.
        transfer.WriteProgress = new Hook(_ => transfer.Cancel());

        await transfer.ExecuteAsync();

        Assert.Equal(CanisterTransferStatus.CANCELED, transfer.CanisterTransferStatus);
        Assert.True(transfer.Canceled);
        // Even the file that was being copied must not be left at the destination.
        Assert.Empty(Directory.GetFiles(destination, "*", SearchOption.AllDirectories));
        Assert.Contains(StatusLine("Canceled"), File.ReadAllText(transfer.TransferLogFile));
    }

    [Fact]
    public async Task OrchestrationListsNoTapesAndRefusesArchiveAndRetrieveWithoutALicence()
    {
        var service = TransferOrchestrationService.Instance;

        // TestEngine started the engine while LTFS listed no drives and then stopped it following
        // drive changes, so the list is empty and its output file holds only [].
        var tapes = await service.GetTapesAsync();
        Assert.True(tapes.Success);
        Assert.Equal(0, tapes.TapeCount);
        Assert.Equal("[]", File.ReadAllText(tapes.OutputFilePath));

        // The licence is checked first, before the sources, tapes and paths.
        var folder = MakeFolder(("a.txt", "alpha"));
        // The null tape and folder and the bare file name would fail on their own, but the licence
        // check has to answer first.
        var results = new[]
        {
            await service.AddArchiveAsync(new[] { folder }, null, null),
            await service.AddRetrieveAsync(new[] { "a.txt" }, "TAPE01", folder),
        };
        Assert.All(results, result =>
        {
            Assert.False(result.Success);
            Assert.Equal("Pro license required for transfer operations", result.ErrorMessage);
        });
    }

    [Fact]
    public async Task TapeOperationsReachLtfsAndEraseSucceedsOnlyOnTheFormattedAnswer()
    {
        DeviceCommunicationProvider.Instance.CliTool = Cli;
        // A drive in the LTFS_MEDIA state, so that eject, check and format each reach the CLI.
        var node = new LtoNode(new LtoDrive("E", "0.0.24.0", "ABC123", LtoDriveStatus.LTFS_MEDIA));

        await node.EjectAsync();
        await node.RepairAsync();
        // Each recorded call starts with the executable, so only its end and the arguments are
        // matched.
        Assert.Contains(Cli.Calls, call => call.EndsWith("LtfsCmdEject E"));
        Assert.Contains(Cli.Calls, call => call.EndsWith("LtfsCmdCheck E"));

        Cli.FormatAnswer = "The medium has been formatted as a LTFS medium.\r\nLTFS15024I Medium formatted successfully.";
        // The drive letter, the /S: serial and the /N: name all have to appear in the format call.
        Assert.True(await node.EraseAsync("Archive01", "ABC123"));
        Assert.Contains(Cli.Calls, call => call.Contains("LtfsCmdFormat E /S:ABC123 /N:Archive01"));

        Cli.FormatAnswer = "LTFS15047E Medium format failed.";
        Assert.False(await node.EraseAsync("Archive01", "ABC123"));
    }

    [Fact]
    public void TapeCapacityHonoursTheForcedMaximumAndTheReservedIndexPercentage()
    {
        try
        {
            // With nothing stored, the reserved share is 5; a value that parses is used; "many"
            // falls back to 5.
            Assert.Equal(5, TapeCapacity.GetReservedIndexPercentage());
            RegistrySettings.Instance.SetValue("ReservedTapeIndexPercentage", "2.5");
            Assert.Equal(2.5, TapeCapacity.GetReservedIndexPercentage());
            RegistrySettings.Instance.SetValue("ReservedTapeIndexPercentage", "many");
            Assert.Equal(5, TapeCapacity.GetReservedIndexPercentage());

            // A maximum below what is already written leaves no room, never less than none.
            RegistrySettings.Instance.SetValue("ForcedSpanningMaximumTapeSize", "1");
            // The drive that holds the test folder already has far more than 1 written, so its
            // usable space clamps to 0 instead of going negative.
            Assert.Equal(0, TapeCapacity.GetUsableFreeSpace(new DriveInfo(Path.GetPathRoot(TestAppData.Root)!)));
        }
        finally
        {
            RegistrySettings.Instance.SetValue<string>("ReservedTapeIndexPercentage", null);
            RegistrySettings.Instance.SetValue<string>("ForcedSpanningMaximumTapeSize", null);
        }
    }

    [Fact]
    public void SpeedUsesTheLastFiveSecondsAndEstimatesTheRest()
    {
        // The total is 200,000; before any report the remaining time is -1 seconds.
        var speed = new Speed(200_000);
        Assert.Equal(-1, speed.ExpectedTimeRemaining.TotalSeconds);

        speed.UpdateSpeed(new ByteProgress("a", 0, 0));
        speed.UpdateSpeed(new ByteProgress("a", 1_000, 1_000));
        speed.UpdateSpeed(new ByteProgress("a", 100_000, 10_000));

        // Reading the third field as milliseconds, the current speed takes the report at 1,000 as
        // its base: (100,000 − 1,000) bytes over 9 seconds is 11,000. The average is 100,000 over
        // 10 seconds, 10,000. The 100,000 left at 11,000 a second gives 9 seconds.
        Assert.Equal(11_000, speed.CurrentSpeed);
        Assert.Equal(10_000, speed.AverageSpeed);
        Assert.Equal(TimeSpan.FromSeconds(9), speed.ExpectedTimeRemaining);
    }

    [Fact]
    public void FilterRulesExcludeOrIncludeByExtensionAndSurviveTheirJson()
    {
        var folder = MakeFolder(("a.jpg", "1"), ("b.tmp", "2"));
        IFileSystemInformation jpg = new FileInformation(Path.Combine(folder, "a.jpg"));
        IFileSystemInformation tmp = new FileInformation(Path.Combine(folder, "b.tmp"));

        // A dot is added where one is missing and case is lowered, and both survive the trip
        // through JSON.
        var exclude = "tmp; .BAK".ToFilterRules(FileFilterType.EXCLUDE).FilterRulesToJson().JsonToFilterRules();
        Assert.Equal(".tmp; .bak", exclude.ToExtensionsString());
        Assert.True(exclude.Pass(jpg));
        Assert.False(exclude.Pass(tmp));

        var include = ".jpg".ToFilterRules(FileFilterType.INCLUDE);
        Assert.Equal(FileFilterType.INCLUDE, include.ToFileFilterType());
        Assert.True(include.Pass(jpg));
        Assert.False(include.Pass(tmp));
        // An empty set of rules lets every file pass.
        Assert.True(Array.Empty<IFilterRule>().Pass(tmp));
    }

    private static string MakeFolder(params (string Name, string Content)[] files)
    {
        // Each call gets its own src folder under a new folder, so tests never share files.
        var folder = Path.Combine(TestAppData.NewFolder(), "src");
        Directory.CreateDirectory(folder);
        foreach (var (name, content) in files)
        {
            File.WriteAllText(Path.Combine(folder, name), content);
        }

        return folder;
    }

    /// <summary>
    /// Matches the log's label column, padded to 25 characters.
    /// </summary>
    private static string StatusLine(string status) => "Status:".PadRight(25) + status;

    /// <summary>
    /// The XxHash64 of the UTF-8 bytes in lowercase hex, the form the log is expected to contain.
    /// </summary>
    private static string XxHash(string content) =>
        Convert.ToHexString(XxHash64.Hash(Encoding.UTF8.GetBytes(content))).ToLowerInvariant();

    private static async Task<DiskNode> IndexedDiskNodeAsync(params string[] paths)
    {
        // One node on the root of the first path covers every path given.
        var node = new DiskNode(new DriveInfo(Path.GetPathRoot(paths[0])!), paths);
        await node.CreateIndexRootAsync();
        return node;
    }

    private static string[] FilesIn(string folder) => Directory.GetFiles(folder).Order().ToArray();

    // Files selected on a disk: on Linux the index joins folders with '', so the trees stay one folder deep.
    private static async Task<Transfer> NewTransferAsync(string destination, TransferType type, params string[] selection)
    {
        // The index roots are copied into the source and destination nodes before the Transfer is
        // built. It does not run until ExecuteAsync, so the caller can set WriteProgress first.
        var sourceNode = new SourceNode(await IndexedDiskNodeAsync(selection));
        var destinationNode = new DestinationNode(await IndexedDiskNodeAsync(destination));
        await sourceNode.CopyIndexRootAsync();
        await destinationNode.CopyIndexRootAsync();
        return new Transfer(Guid.NewGuid(), sourceNode, destinationNode, type, new TransferSettings(type));
    }

    private static async Task<Transfer> ArchiveThroughEngineAsync(string[] selection, string destination) =>
        await TransferThroughEngineAsync(await IndexedDiskNodeAsync(selection), await IndexedDiskNodeAsync(destination), TransferType.ARCHIVE);

    // As the program joins them: the source and destination that the pages chose, then the transfer, awaited to its end.
    private static async Task<Transfer> TransferThroughEngineAsync(INode source, INode destination, TransferType type)
    {
        var engine = CanEngineProvider.Instance;
        engine.SetSource(source);
        engine.SetDestinationNodes(new[] { destination });
        await engine.CreateTransfers(type);

        // The engine is shared, so this takes the transfer just created, the last in its list.
        var transfer = (Transfer)engine.Transfers.Last();
        // Polls every 50 ms while the transfer is queued or running, and fails after 30 s.
        for (var waited = 0; transfer.IsRunning() || transfer.CanisterTransferStatus == CanisterTransferStatus.QUEUED; waited += 50)
        {
            Assert.True(waited < 30_000, "The transfer did not finish");
            await Task.Delay(50);
        }

        return transfer;
    }

    // A tape that LTFS has mounted at the letter: on Linux, DriveInfo reads the link of that name in the working folder.
    private static async Task<LtoNode> MountedTapeAsync(string letter, params (string Name, string Content)[] files)
    {
        DeviceCommunicationProvider.Instance.CliTool = Cli;
        // The link is named by the letter and made in the current folder, which is why callers
        // move to a fresh one first.
        File.CreateSymbolicLink(letter, MakeFolder(files));
        var node = new LtoNode(new LtoDrive(letter, "0.0.24.0", "TAPE0" + letter, LtoDriveStatus.LTFS_MEDIA));
        // Waits up to 30 s for the node to settle.
        await node.WaitUntilSettledAsync(TimeSpan.FromSeconds(30), CancellationToken.None);
        return node;
    }

    /// <summary>Runs its action on every progress report, at once and on the reporting thread.</summary>
    private class Hook(Action<ByteProgress> action) : IProgress<ByteProgress>
    {
        public void Report(ByteProgress value) => action(value);
    }

    /// <summary>Answers LTFS's commands: no drives, the format answer set, nothing for the rest.</summary>
    private class FakeCliTool : ICliTool
    {
        public List<string> Calls { get; } = new();
        public string FormatAnswer { get; set; } = string.Empty;

        public string Run(string executable) => Run(executable, string.Empty);

        public string Run(string executable, IEnumerable<string> arguments) => Run(executable, string.Join(" ", arguments));

        public string Run(string executable, string args)
        {
            lock (Calls)
            {
                // Adding under a lock keeps the list whole if Run is called from more than one
                // thread. TrimEnd drops the trailing space left by empty arguments.
                Calls.Add($"{executable} {args}".TrimEnd());
            }

            // Only format commands get an answer; an empty answer to the drive listing means no
            // drives.
            return executable.EndsWith("LtfsCmdFormat") ? FormatAnswer : string.Empty;
        }
    }
}
