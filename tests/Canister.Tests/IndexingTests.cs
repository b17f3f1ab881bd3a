/*
 * Tests IndexUtility's disk, tape and file indexes on small real folders made under the temporary
 * app data root. MakeFolder writes zero-filled files of the given sizes, so each expected size is
 * just a byte count. IndexTapeIntoCatalog keeps a fixed order: build the index, move any existing
 * catalog for the label aside, point the JSON folder at Catalogs\<label>\Current, persist it, then
 * index. Catalogs go into the shared catalogs folder, so each tape test uses a random label.
 */
using FenleNex.Win.Canister.Utilities.CanisterSettings;
using FenleNex.Win.Canister.Utilities.Indexing;
using FenleNex.Win.SharedDependencies.StorageBrowser.Entities;
using Indexing.Entities;
using Xunit;

namespace Canister.Tests;

// The index code joins paths with '\' (Windows); here, on Linux, the trees are one folder deep.
public class IndexingTests
{
    private static string MakeFolder(params (string Name, int Size)[] files)
    {
        var folder = TestAppData.NewFolder();
        foreach (var (name, size) in files)
            File.WriteAllBytes(Path.Combine(folder, name), new byte[size]);
        return folder;
    }

    private static string CurrentCatalog(string label) =>
        Path.Combine(SettingProvider.Instance.CanisterCatalogsFolder, label, "Current");

    // As LtoNode.CreateIndexRootAsync: index the tape into Catalogs\<label>\Current.
    private static async Task<TapeIndex> IndexTapeIntoCatalog(string tapeRoot, string label)
    {
        var tapeIndex = IndexUtility.CreateTapeIndex(tapeRoot);
        // The move must come before the new Current catalog is written, or the old content.json
        // would not reach History.
        IndexUtility.MoveCatalogIfAlreadyExists(label);
        tapeIndex.JsonFolderPath = CurrentCatalog(label);
        tapeIndex.PersistToJson();
        await IndexUtility.IndexTape(tapeIndex, CancellationToken.None);
        return tapeIndex;
    }

    /// <summary>
    /// Sorting by name keeps the comparisons independent of traversal order.
    /// </summary>
    private static (string, long)[] FilesOf(ICanisterIndexRoot root) =>
        root.GetIterator().TraverseFiles().Select(f => (f.Name, f.FileInformation.Size)).OrderBy(f => f.Name).ToArray();

    [Fact]
    public async Task IndexDiskCountsItemsAndSizeAndLeavesOutBlacklistedNames()
    {
        var folder = MakeFolder(("a.txt", 3), ("b.bin", 5), (".DS_Store", 7));
        Directory.CreateDirectory(Path.Combine(folder, "empty"));
        var diskIndex = IndexUtility.CreateDiskIndex(folder, null);
        var counter = 0;
        diskIndex.ItemCounterUpdated += (_, e) => counter = e;
        diskIndex.JsonFolderPath = Path.Combine(TestAppData.NewFolder(), "disk");
        diskIndex.PersistToJson();

        await IndexUtility.IndexDisk(diskIndex, CancellationToken.None);

        // Sizes 3 + 5 give 8; .DS_Store (7 bytes) counts toward neither size nor items, and the
        // last counter event reports 2.
        Assert.Equal((8L, 2, 2), (diskIndex.Size, diskIndex.Items, counter));
        Assert.Equal(new[] { ("a.txt", 3L), ("b.bin", 5L) }, FilesOf(diskIndex));
        // A subfolder takes the selection of the folder it is found in.
        Assert.Equal(SelectionState.Checked, Assert.Single(diskIndex.Directories).SelectionState);
    }

    [Fact]
    public async Task TapeCatalogIsPersistedAndReloadedByVolumeLabelAndTheOldOneMovesToHistory()
    {
        // Six random hex characters keep labels apart inside the shared catalogs folder.
        var label = "TAPE" + Guid.NewGuid().ToString("N")[..6];
        Directory.CreateDirectory(CurrentCatalog(label));
        // This earlier catalog, holding only "{}", must end up as the only History entry.
        File.WriteAllText(Path.Combine(CurrentCatalog(label), "content.json"), "{}");

        var tapeIndex = await IndexTapeIntoCatalog(MakeFolder(("a.txt", 3), ("b.txt", 4)), label);
        var reloaded = IndexUtility.GetTapeIndex(label);

        var history = Directory.GetDirectories(Path.Combine(SettingProvider.Instance.CanisterCatalogsFolder, label, "History"));
        Assert.Equal("{}", File.ReadAllText(Path.Combine(Assert.Single(history), "content.json")));
        // Reloading by label reads Current back: 3 + 4 = 7 bytes in 2 files.
        Assert.Equal((7L, 2), (reloaded.Size, reloaded.Items));
        Assert.Equal(FilesOf(tapeIndex), FilesOf(reloaded));
        // A label with no catalog gives null.
        Assert.Null(IndexUtility.GetTapeIndex("UNKNOWN" + label));
    }

    [Fact]
    public async Task SelectiveRestoreMarksFoundPathsAndClonesOnlyTheSelection()
    {
        var label = "TAPE" + Guid.NewGuid().ToString("N")[..6];
        await IndexTapeIntoCatalog(MakeFolder(("a.txt", 3), ("b.txt", 4)), label);
        var tapeIndex = IndexUtility.GetTapeIndex(label);

        var result = await tapeIndex.MarkItemsForSelectionAsync(new[] { "a.txt", "missing.txt" });
        var clone = tapeIndex.CloneSelectedItems(Path.Combine(TestAppData.NewFolder(), label));

        Assert.Equal(1, result.FoundCount);
        Assert.Equal(new[] { "missing.txt" }, result.NotFoundPaths);
        // Only one of the two files is marked, so the root becomes Partial.
        Assert.Equal(SelectionState.Partial, tapeIndex.SelectionState);
        Assert.Equal(new[] { ("a.txt", 3L) }, FilesOf(clone));
        Assert.Equal((3L, 1), (clone.Size, clone.Items));
        // Cloning leaves the stored catalog alone, and a fresh load still lists both files.
        Assert.Equal(new[] { ("a.txt", 3L), ("b.txt", 4L) }, FilesOf(IndexUtility.GetTapeIndex(label)));
    }

    [Fact]
    public void FileIndexRoundTripsThroughItsJsonFile()
    {
        var tapeRoot = MakeFolder(("a.txt", 3), ("b.txt", 4));
        var basePath = TestAppData.NewFolder();

        var json = IndexUtility.CreateFileIndex(tapeRoot, "SERIAL1");
        var file = IndexUtility.SaveFileIndexJson(json, "SERIAL1", basePath);
        var fileIndex = IndexUtility.DeserializeFileIndexJson(file);

        Assert.Equal(Path.Combine(basePath, "SERIAL1.json"), file.FullName);
        // Saving writes SERIAL1.json into basePath and one file into SERIAL1.history.
        Assert.Single(Directory.GetFiles(Path.Combine(basePath, "SERIAL1.history")));
        Assert.Equal((tapeRoot, 7L, 2), (fileIndex.Name, fileIndex.Size, fileIndex.Items));
    }

    [Fact]
    public void Xxh64OfTheEmptyInputIsThePublishedValue()
    {
        // Convert.ToHexString writes uppercase hex, so the expected string is uppercase.
        Assert.Equal("EF46DB3751D8E999", Convert.ToHexString(XXH64.Create().ComputeHash(Array.Empty<byte>())));
    }
}
