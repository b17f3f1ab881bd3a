using FenleNex.Win.Canister.Utilities.Indexing.Entities;
using FenleNex.Win.SharedDependencies.StorageBrowser.Entities;
using FenleNex.Win.SharedDependencies.StorageBrowser.Indexing;
using FenleNex.Win.SharedDependencies.Utilities.FileSystem;

namespace Indexing.Entities;

/// <summary>
/// The index of a tape. Its root is the tape's drive (e.g. "E:"), a folder on it, or its volume
/// label; its catalog is one content.json per folder under JsonFolderPath
/// (Catalogs\&lt;label&gt;\Current for the tape's catalog).
/// </summary>
public class TapeIndex : IndexDirectory, ICanisterIndexRoot
{
    private string _jsonFolderPath;
    private int _itemCounter;

    /// <summary>Raised while indexing with the number of items found so far.</summary>
    public event EventHandler<int> ItemCounterUpdated;

    public TapeIndex()
    {
    }

    public TapeIndex(string root)
    {
        Name = root;
        Size = -1;
        IsBeingDeserialized = false;
    }

    public override string JsonFolderPath
    {
        get => _jsonFolderPath;
        set => _jsonFolderPath = value;
    }

    public bool FileOrCollection => SelectionState == SelectionState.Indeterminate;

    public IndexIterator GetIterator() => new(this);

    /// <summary>
    /// Reads the catalog once the tape has been indexed (its size is known), else the tape itself.
    /// </summary>
    public override async Task LoadContents()
    {
        if (Size != -1 && File.Exists(JsonLocation()))
            RetrieveFilesAndFoldersFromJson();
        else
            RetrieveFilesAndFolders();
    }

    /// <summary>The root folder is read as it is named; a drive such as "E:" at its top folder.</summary>
    protected override string ContentPath() => FullPath + Path.DirectorySeparatorChar;

    protected override void NotifyParentOfIndexThreshold(int counter)
    {
        _itemCounter += counter;
        ItemCounterUpdated?.Invoke(this, _itemCounter);
    }

    /// <summary>
    /// Selects the given paths (relative to the tape's root) and nothing else; the folders above
    /// them become partly selected.
    /// </summary>
    public Task<SelectionMarkingResult> MarkItemsForSelectionAsync(string[] sourcePaths)
    {
        return Task.Run(() =>
        {
            var result = new SelectionMarkingResult();
            IndexIterator.Load(this);
            DeselectAllChildren();
            SelectionState = SelectionState.Unchecked;

            foreach (var sourcePath in sourcePaths)
            {
                var item = FindItem(sourcePath);
                if (item == null)
                {
                    result.NotFoundPaths.Add(sourcePath);
                    continue;
                }

                item.SelectionState = SelectionState.Checked;
                result.FoundCount++;
            }

            UpdateSelectionState(this);
            return result;
        });
    }

    private IIndexItem FindItem(string path)
    {
        IndexDirectory directory = this;
        var names = path.Split('\\', '/', StringSplitOptions.RemoveEmptyEntries);
        for (var i = 0; i < names.Length - 1 && directory != null; i++)
        {
            IndexIterator.Load(directory);
            directory = (IndexDirectory)directory.Directories.FirstOrDefault(d => d.Name == names[i]);
        }

        if (directory == null || names.Length == 0) return null;
        IndexIterator.Load(directory);
        return (IIndexItem)directory.Files.FirstOrDefault(f => f.Name == names[^1])
               ?? directory.Directories.FirstOrDefault(d => d.Name == names[^1]);
    }

    /// <summary>A loaded folder whose children are all checked is checked; one with some selected is partly selected.</summary>
    private static void UpdateSelectionState(IndexDirectory directory)
    {
        if (!directory.ContentLoaded || directory.SelectionState == SelectionState.Checked) return;
        foreach (IndexDirectory subDirectory in directory.Directories)
            UpdateSelectionState(subDirectory);

        var states = directory.Files.Select(f => f.SelectionState)
            .Concat(directory.Directories.Select(d => d.SelectionState)).ToList();
        if (states.Count > 0 && states.All(state => state == SelectionState.Checked))
            directory.SelectionState = SelectionState.Checked;
        else if (states.Any(state => state != SelectionState.Unchecked))
            directory.SelectionState = SelectionState.Indeterminate;
    }

    /// <summary>
    /// A copy of this index whose catalog is in tempJsonFolderPath and holds only the checked and
    /// partly selected items.
    /// </summary>
    public ICanisterIndexRoot CloneSelectedItems(string tempJsonFolderPath)
    {
        FileFolderHelper.CreatePath(tempJsonFolderPath);
        FileFolderHelper.CopyFilesRecursively(JsonFolderPath, tempJsonFolderPath);
        var clone = new TapeIndex(Name) { JsonFolderPath = tempJsonFolderPath, Size = Size, Items = Items };
        CopySelection(this, clone);
        clone.PersistBasedOnSelectionState();
        return clone;
    }

    private static void CopySelection(IndexDirectory source, IndexDirectory clone)
    {
        clone.SelectionState = source.SelectionState;
        if (source.SelectionState != SelectionState.Indeterminate) return;

        IndexIterator.Load(clone);
        foreach (var file in clone.Files)
            file.SelectionState = source.Files.First(f => f.Name == file.Name).SelectionState;
        foreach (IndexDirectory directory in clone.Directories)
            CopySelection((IndexDirectory)source.Directories.First(d => d.Name == directory.Name), directory);
    }
}
