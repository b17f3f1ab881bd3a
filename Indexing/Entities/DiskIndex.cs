using FenleNex.Win.Canister.Utilities.Indexing;
using FenleNex.Win.Canister.Utilities.Indexing.Entities;
using FenleNex.Win.SharedDependencies.StorageBrowser.Entities;
using FenleNex.Win.SharedDependencies.StorageBrowser.Indexing;

namespace Indexing.Entities;

/// <summary>
/// The index of the selected files and folders of a disk, under their common path; with no paths
/// it is the whole common path (the whole disk). Its JSON lives in a temp folder.
/// </summary>
public class DiskIndex : DiskIndexDirectory, ICanisterIndexRoot
{
    private readonly string[] _paths;
    private string _jsonFolderPath;
    private int _itemCounter;

    /// <summary>Raised while indexing with the number of items found so far.</summary>
    public event EventHandler<int> ItemCounterUpdated;

    public DiskIndex(string commonPath, string[] paths)
    {
        Name = commonPath;
        // A selection of just the common path (a single folder) is the whole common path.
        _paths = paths?.Length == 1 && Path.TrimEndingDirectorySeparator(paths[0]) == commonPath ? null : paths;
        Size = -1;
        SelectionState = SelectionState.Checked;
    }

    public override string JsonFolderPath
    {
        get => _jsonFolderPath;
        set => _jsonFolderPath = value;
    }

    public bool FileOrCollection => _paths != null;

    public IndexIterator GetIterator() => new(this);

    /// <summary>Reads its JSON once the disk has been indexed (its size is known), else the disk.</summary>
    public override async Task LoadContents()
    {
        if (Size != -1 && File.Exists(JsonLocation()))
            RetrieveFilesAndFoldersFromJson();
        else if (_paths == null)
            RetrieveFilesAndFolders();
        else
            RetrieveSelectedItems();
    }

    private void RetrieveSelectedItems()
    {
        _files = new List<IIndexFile>();
        _directories = new List<IIndexDirectory>();
        var commonPath = Name;
        foreach (var path in _paths)
        {
            if (Directory.Exists(path))
            {
                if (path.PassesBlackListFilter())
                    _directories.Add(new DiskIndexDirectory(path, this) { Name = Path.GetRelativePath(commonPath, path) });
            }
            else if (path.PassesBlackListFilterForFiles())
            {
                _files.Add(new IndexFile(path, this) { Name = Path.GetRelativePath(commonPath, path) });
            }
        }

        NotifyParentOfIndexThreshold(_files.Count);
        if (_directories.Count == 0) ChildSizeChanged();
    }

    protected override void NotifyParentOfIndexThreshold(int counter)
    {
        _itemCounter += counter;
        ItemCounterUpdated?.Invoke(this, _itemCounter);
    }

    /// <summary>An independent copy that reads its JSON from tempJsonFolderPath, where it was copied.</summary>
    public ICanisterIndexRoot Clone(string tempJsonFolderPath)
    {
        return new DiskIndex(Name, _paths) { JsonFolderPath = tempJsonFolderPath, Size = Size, Items = Items };
    }
}
