/*
 * Tests the hardware layer's shared DeviceCommunicationProvider by putting FakeLtfs in place of
 * its CliTool. FakeLtfs records each executable's file name with its arguments and gives back the
 * same Answer to every call. The constructor reaches the test engine first, then installs the fake
 * and turns demo mode off. Dispose puts a real CliTool back, so the shared provider is left in a
 * known state. Each test sets Answer before the provider call that parses it, then compares the
 * recorded Calls with the expected commands. The demo mode test works on folders and expects no
 * calls at all.
 */
using FenleNex.Win.Canister.HardwareInterface;
using FenleNex.Win.Canister.HardwareInterface.Entities;
using FenleNex.Win.Canister.HardwareInterface.Enums;
using FenleNex.Win.Canister.HardwareInterface.Exceptions;
using FenleNex.Win.Canister.HardwareInterface.Interfaces;
using FenleNex.Win.Canister.HardwareInterface.Util;
using FenleNex.Win.SharedDependencies.Utilities.Settings;
using Xunit;

namespace Canister.Tests;

/// <summary>
/// The LTFS tools are a device: a fake ICliTool records each command and answers with LTFS-shaped text.
/// </summary>
public class HardwareTests : IDisposable
{
    /// <summary>
    /// Two drives: the first has a blank letter cell and LTFS media, the second is assigned E and
    /// has no media. Splitting on '\n' puts the first drive's row at index 2.
    /// </summary>
    private const string DriveTable =
        "Assigned Address  Serial     Status\n" +
        "-------- -------- ---------- ---------------\n" +
        "         0.0.24.0 1068001234 LTFS_MEDIA\n" +
        "E        0.0.25.0 1068005678 no_media\n";

    /// <summary>
    /// The provider is one instance for the whole process, so whatever a test sets here stays for
    /// later tests unless Dispose resets it.
    /// </summary>
    private readonly DeviceCommunicationProvider _provider = DeviceCommunicationProvider.Instance;
    /// <summary>
    /// xUnit builds a new class instance for each test, so Calls starts empty in every test.
    /// </summary>
    private readonly FakeLtfs _ltfs = new();

    public HardwareTests()
    {
        // LTFS counts as installed once the engine has started (TestEngine), and the engine leaves these drives alone.
        _ = TestEngine.Instance;
        _provider.CliTool = _ltfs;
        // With demo mode off the provider runs the tool; with it on it reads the demo folders
        // instead and runs nothing, as the demo test shows.
        _provider.DemoModeActive = false;
    }

    public void Dispose()
    {
        // A real tool goes back so that tests in other classes never reach this fake.
        _provider.CliTool = new CliTool();
        _provider.DemoModeActive = false;
    }

    [Fact]
    public void ListingParsesTheDriveTableAndMergesLaterListingsIntoTheSameDrives()
    {
        _ltfs.Answer = DriveTable;
        var drives = _provider.GetLtoDrives().ToList();
        // Listing runs LtfsCmdDrives with no arguments; the fake trims the trailing space from the
        // record.
        Assert.Equal(["LtfsCmdDrives"], _ltfs.Calls);
        Assert.Equal(("", "0.0.24.0", "1068001234", LtoDriveStatus.LTFS_MEDIA), Describe(drives[0]));
        // The blank letter cell becomes "" and lowercase "no_media" maps to NO_MEDIA, so status
        // matching ignores case.
        Assert.Equal(("E", "0.0.25.0", "1068005678", LtoDriveStatus.NO_MEDIA), Describe(drives[1]));

        _ltfs.Answer = DriveTable.Replace("         0.0.24.0", "F        0.0.24.0").Replace("no_media", "LTFS_MEDIA");
        // A second listing returns the same drive objects, by reference, and updates them in
        // place: the first now has letter F and the second has LTFS media.
        Assert.Equal<ILtoDrive>(drives, _provider.GetLtoDrives(), ReferenceEquals);
        Assert.Equal("F", drives[0].AssignedDriveLetter);
        Assert.Equal(LtoDriveStatus.LTFS_MEDIA, drives[1].LtoDriveStatus);

        // Index 2 is the first drive's row, so the new listing holds only the second drive, still
        // the same object.
        _ltfs.Answer = string.Join('\n', DriveTable.Split('\n').Where((_, line) => line != 2));
        Assert.Equal<ILtoDrive>([drives[1]], _provider.GetLtoDrives(), ReferenceEquals);

        // A row whose last cell is empty ends with the cell before it.
        _ltfs.Answer = DriveTable.Replace(" no_media", "");
        _provider.GetLtoDrives();
        Assert.Equal(LtoDriveStatus.RESET, drives[1].LtoDriveStatus);
    }

    /// <summary>
    /// The first table has no Address column, the second has only two dash runs under three header
    /// names, and the third has no Status column.
    /// </summary>
    [Theory]
    [InlineData("Assigned Status\r\n-------- ----------\r\nE        NO_MEDIA\r\n")]
    [InlineData("Assigned Address Status\n-------- ----------\nE        NO_MEDIA\n")]
    [InlineData("Assigned Address\n-------- --------\nE        0.0.25.0\n")]
    public void MalformedDriveTableRaises(string table)
    {
        _ltfs.Answer = table;
        Assert.Throws<LtfsReturnValueValidationException>(() => _provider.GetLtoDrives());
    }

    [Fact]
    public void DriveOperationsRunTheirLtfsTools()
    {
        var drive = new LtoDrive("E", "0.0.25.0", "1068005678", LtoDriveStatus.LTFS_MEDIA);
        // The provider chooses a free letter, and the test reads it back from the first character
        // of the DriveInfo name to build the expected assign command.
        var letter = _provider.CreateDriveInfo(drive).Name[0];
        _provider.LoadTape(drive, new DriveInfo("E"));
        _provider.EjectDrive(drive);
        _provider.Repair(drive);
        _provider.Unmount(drive);
        _provider.Unmount(new LtoDrive("E", "0.0.25.0", "1068005678", LtoDriveStatus.NO_MEDIA));
        // Unmount on a drive with LTFS media ejects it and then unassigns it. On a NO_MEDIA drive
        // it only unassigns.
        Assert.Equal([$"LtfsCmdAssign {letter} 0.0.25.0", "LtfsCmdLoad E", "LtfsCmdEject E", "LtfsCmdCheck E",
            "LtfsCmdEject E", "LtfsCmdUnassign E", "LtfsCmdUnassign E"], _ltfs.Calls);

        _ltfs.Answer = "Drive not found";
        // When the assign tool answers "Drive not found", CreateDriveInfo gives null.
        Assert.Null(_provider.CreateDriveInfo(drive));
    }

    [Fact]
    public void FormatPassesLetterSerialAndNameAndRunsNothingForAnEmptyNameOrABadSerial()
    {
        var drive = new LtoDrive("E", "0.0.25.0", "1068005678", LtoDriveStatus.LTFS_MEDIA);
        _provider.Format(drive, "Tape1", "ABC123");
        _provider.Format(drive, "", "ABC123");
        _provider.Format(drive, "Tape1", "ABC-12");
        // Only the first Format runs a tool; an empty name, or a serial containing '-', runs
        // nothing.
        Assert.Equal(["LtfsCmdFormat E /S:ABC123 /N:Tape1 /SF:1M /NF:metadata.xml"], _ltfs.Calls);

        // A name with a space reaches the tool as one argument.
        _provider.CliTool = new PrintfLtfs();
        // PrintfLtfs prints each argument on its own line, so "Tape 1" on one line shows that it
        // was passed as a single argument; Format returns the tool's output.
        Assert.Equal("E\n/S:ABC123\n/N:Tape 1\n/SF:1M\n/NF:metadata.xml\n", _provider.Format(drive, "Tape 1", "ABC123"));
    }

    [Fact]
    public void DemoModeKeepsTheDrivesInFolderNames()
    {
        var container = DemoModeUtil.GetFakeLtoDriveContainer();
        // The container is shared between runs, so folders left from earlier runs are deleted
        // first.
        foreach (var folder in container.GetDirectories()) folder.Delete(true);
        // Folder names read as prefix^serial^address^status, with an optional fifth part for the
        // letter; both prefix and status match in any case.
        container.CreateSubdirectory("LTO^S1^A1^NO_MEDIA");
        container.CreateSubdirectory("lto^S2^A2^ltfs_media^E").CreateSubdirectory("data");
        File.WriteAllText(Path.Combine(container.FullName, "lto^S2^A2^ltfs_media^E", "file.txt"), "x");
        // A folder without that pattern is not listed as a drive.
        container.CreateSubdirectory("Other");
        _provider.DemoModeActive = true;

        var drives = _provider.GetLtoDrives().OrderBy(drive => drive.Serial).ToList();
        Assert.Equal([("", "A1", "S1", LtoDriveStatus.NO_MEDIA), ("E", "A2", "S2", LtoDriveStatus.LTFS_MEDIA)],
            drives.Select(Describe));

        var letter = _provider.CreateDriveInfo(drives[0]).Name[0];
        // In demo mode CreateDriveInfo renames the folder, setting the status to LTFS_MEDIA and
        // adding the chosen letter.
        Assert.Equal([$"LTO^S1^A1^LTFS_MEDIA^{letter}", "Other", "lto^S2^A2^ltfs_media^E"], FolderNames(container));
        _provider.GetLtoDrives();
        _provider.EjectDrive(drives[0]);
        // Ejecting rewrites the status in the name as NO_MEDIA and keeps the letter.
        Assert.Contains($"LTO^S1^A1^NO_MEDIA^{letter}", FolderNames(container));
        _provider.Unmount(drives[0]);
        _provider.Format(drives[1], "Tape1", "ABC123");
        // Unmount removes the letter from the name. Format leaves the second folder's name
        // unchanged.
        Assert.Equal(["LTO^S1^A1^NO_MEDIA", "Other", "lto^S2^A2^ltfs_media^E"], FolderNames(container));
        // Format empties the folder, removing both file.txt and the data subfolder.
        Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(container.FullName, "lto^S2^A2^ltfs_media^E")));
        Assert.Empty(_ltfs.Calls);
    }

    [Fact]
    public void FsutilDriveLettersAreParsedAndOtherOutputRaises()
    {
        _ltfs.Answer = "Drives: C:\\ D:\\ \n";
        // The fsutil line "Drives: C:\ D:\ " yields the letters C and D.
        Assert.Equal(['C', 'D'], _provider.GetDriveLettersInUseCLI());
        Assert.Equal(["fsutil fsinfo drives"], _ltfs.Calls);

        _ltfs.Answer = "Laufwerke: C:\\ \n";
        // Output with any other prefix raises ParseException, and so does a lowercase letter.
        Assert.Throws<ParseException>(() => _provider.GetDriveLettersInUseCLI());
        _ltfs.Answer = "Drives: c:\\ \n";
        Assert.Throws<ParseException>(() => _provider.GetDriveLettersInUseCLI());
    }

    [Fact]
    public void CliToolGivesExactlyNothingForNoOutputAndLinesEndingInNewline()
    {
        Assert.Equal("", new CliTool().Run("true"));
        // These run real processes. A program that prints nothing gives "", and the CR of each
        // CRLF line ending is dropped.
        Assert.Equal("a\nb\n", new CliTool().Run("printf", @"a\r\nb\r\n"));
    }

    private static (string, string, string, LtoDriveStatus) Describe(ILtoDrive drive) =>
        (drive.AssignedDriveLetter, drive.Address, drive.Serial, drive.LtoDriveStatus);

    /// <summary>
    /// Ordinal order puts the uppercase "LTO" and "Other" ahead of the lowercase "lto".
    /// </summary>
    private static List<string> FolderNames(DirectoryInfo container) =>
        container.GetDirectories().Select(folder => folder.Name).Order(StringComparer.Ordinal).ToList();

    private sealed class FakeLtfs : ICliTool
    {
        public List<string> Calls { get; } = [];
        public string Answer { get; set; } = string.Empty;

        public string Run(string executable) => Run(executable, string.Empty);

        /// <summary>
        /// Arguments are joined with spaces, so a space inside an argument can't be seen in Calls;
        /// the Format test uses PrintfLtfs for that reason.
        /// </summary>
        public string Run(string executable, IEnumerable<string> arguments) => Run(executable, string.Join(" ", arguments));

        public string Run(string executable, string args)
        {
            // Only the executable's file name is kept, so its folder does not affect the expected
            // strings.
            Calls.Add($"{Path.GetFileName(executable)} {args}".TrimEnd());
            return Answer;
        }
    }

    /// <summary>The LTFS tools replaced by printf, which prints each argument that it is given on a line of its own.</summary>
    private sealed class PrintfLtfs : ICliTool
    {
        public string Run(string executable) => Run(executable, string.Empty);

        /// <summary>
        /// Putting "%s\n" first as printf's format string makes printf print every following
        /// argument on a line of its own.
        /// </summary>
        public string Run(string executable, IEnumerable<string> arguments) => new CliTool().Run("printf", arguments.Prepend(@"%s\n"));

        /// <summary>
        /// The string form passes the format and the arguments to CliTool as one command-line
        /// string, and CliTool splits it.
        /// </summary>
        public string Run(string executable, string args) => new CliTool().Run("printf", @"%s\n " + args);
    }
}
