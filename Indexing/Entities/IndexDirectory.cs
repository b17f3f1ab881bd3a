/*
 * A node in a tree that indexes a directory. When loaded, a node fills its file and subfolder
 * lists from its cached content.json, or else by listing the folder on disk. Listing notifies
 * ancestors in batches of files. Each finished leaf then works out its size and item count and
 * passes them up the parent chain, persisting every node's JSON on the way. Selected items can be
 * cloned into a pruned tree, and unselected ones can be pruned in place. Several members cast
 * Parent to IndexDirectory, so parents are expected to be of this type.
 */
using Indexing.Entities;
using log4net;
using Newtonsoft.Json;
using FenleNex.Win.Canister.Utilities.Encoding;
using FenleNex.Win.SharedDependencies.StorageBrowser.Entities;
using FenleNex.Win.SharedDependencies.StorageBrowser.Indexing;
using FenleNex.Win.SharedDependencies.Utilities.FileSystem;
using System.ComponentModel;
using System.Reflection;
using System.Security.AccessControl;
using FenleNex.Win.Canister.Utilities.CanisterSettings;
using FileSystemInfo = FenleNex.Win.SharedDependencies.StorageBrowser.FileSystemInfo;

namespace FenleNex.Win.Canister.Utilities.Indexing.Entities;

[Serializable]
public class IndexDirectory : IndexDirectoryBase, INotifyPropertyChanged
{
    /// <summary>
    /// Counts files added since the last threshold notification. It goes back to zero after every
    /// UI_ENUMERATION_STEP files.
    /// </summary>
    private int _counter;
    [JsonIgnore] private IOperationResult _operationResult;

    /// <summary>
    /// Set only around Serializer.Serialize in PersistToJson.
    /// </summary>
    public bool IsBeingSerialized;
    private bool _isBeingDeserialized;

    public override FileSystemInfo.IDirectoryInformation DirectoryInformation { get; set; }

    public IOperationResult OperationResult
    {
        get => _operationResult;
        set
        {
            // Null and the same reference are ignored. A real change marks the parent, not this
            // node, as changed, so a later Update on the parent writes its JSON.
            if (_operationResult == value || value == null) return;
            _operationResult = value;
            ((IndexDirectory)Parent).FilesHaveChanged = true;
        }
    }

    public int Items { get; set; }
    public long Size { get; set; }
    public bool FilesHaveChanged { get; set; }

    public override string FullPath
    {
        get
        {
            // Built recursively, so a parent with FullPath "D:" and Name "Docs" gives "D:\Docs".
            // Assigning FullPath does nothing.
            if (Parent?.FullPath != null)
                return $"{Parent.FullPath}\\{Name}";
            return Name;
        }
        set { }
    }

    public override string RelativePath
    {
        get
        {
            // A node without a parent is the root with an empty relative path, so its direct
            // children get just their Name.
            if (Parent == null) return string.Empty;
            return Path.Combine(Parent.RelativePath, Name);
        }
        set => throw new NotSupportedException();
    }

    public virtual string JsonFolderPath
    {
        // Each level appends its Name to the parent's JSON folder, so the cache folders mirror the
        // directory tree.
        get => $"{((IndexDirectory)Parent).JsonFolderPath}\\{Name}";
        set { }
    }

    public bool IsBeingDeserialized
    {
        get => _isBeingDeserialized;
        set
        {
            _isBeingDeserialized = value;
            // Only clearing the flag cascades, and only to subdirectories already loaded. Setting
            // it true affects this node alone.
            if (value) return;
            _directories?.ForEach(dir => ((IndexDirectory)dir).IsBeingDeserialized = false);
        }
    }

    public IndexDirectory()
    {
        // Used when deserializing. The node starts in the deserializing state, so LoadContents
        // does nothing until the flag is cleared.
        IsBeingDeserialized = true;
    }

    public IndexDirectory(string directory, IndexDirectory parent = null)
        : base(directory, parent)
    {
        var fileInfo = new FileInfo(directory);
        var directoryInfo = new DirectoryInfo(directory);
        // The on-disk name is LTFS percent-encoded, so Name holds the decoded form. ContentPath
        // encodes it again to reach the folder.
        Name = Percent.Decode(fileInfo.Name, Percent.EncodeType.LTFS).TrimStart('\\');
        Parent = parent;
        // -1 means the size is not known yet. ChildSizeChanged on the parent waits until no
        // subdirectory still has -1.
        Size = -1;
        DirectorySecurity accessControl = null;
        // If reading the ACL fails, accessControl stays null and DirectoryInformation is built
        // without it.
        try
        {
            accessControl = directoryInfo.GetAccessControl();
        }
        catch
        {
            // ignored
        }

        DirectoryInformation =
            new FenleNex.Win.SharedDependencies.StorageBrowser.FileSystemInfo.DirectoryInformation(fileInfo,
                accessControl);
        // A new child takes the selection state of its parent.
        if (parent != null) _selectionState = parent.SelectionState;
        _counter = 0;
    }

    public string GetPath()
    {
        // Same shape as FullPath but not virtual, so overrides of FullPath don't affect it.
        if (Parent?.GetPath() != null)
            return $"{Parent.GetPath()}\\{Name}";
        return Name;
    }

    /// <summary>
    /// There is no await, so this completes synchronously. A cached content.json is preferred over
    /// listing the disk.
    /// </summary>
    public override async Task LoadContents()
    {
        if (IsBeingDeserialized) return;
        if (File.Exists(JsonLocation()))
            RetrieveFilesAndFoldersFromJson();
        else
            RetrieveFilesAndFolders();
    }

    public void PersistToJson()
    {
        IsBeingSerialized = true;
        var json = Serializer.Serialize(this);
        IsBeingSerialized = false;
        // The JSON folder is created first because nested folders may not exist yet. The write
        // replaces any earlier content.json.
        Directory.CreateDirectory(Path.GetDirectoryName(JsonLocation()));
        File.WriteAllText(JsonLocation(), json);
    }

    /// <summary>
    /// Builds a pruned copy that keeps checked files, plus checked or indeterminate subdirectories
    /// cloned recursively. Each clone recomputes its totals and writes its own content.json.
    /// </summary>
    internal virtual IIndexDirectory CloneSelectedItems(IndexDirectory parent)
    {
        var indexDirectory = new IndexDirectory(FullPath, parent)
        {
            Size = Size,
            Items = Items,
            Parent = parent,
            _selectionState = _selectionState
        };


        if (_files != null)
        {
            indexDirectory._files = new List<IIndexFile>();
            foreach (IndexFile file in _files.Where(f => f.SelectionState == SelectionState.Checked))
            {
                indexDirectory._files.Add(file.Clone(indexDirectory));
            }
        }

        if (_directories != null)
        {
            indexDirectory._directories = new List<IIndexDirectory>();
            foreach (IndexDirectory directory in _directories.Where(d =>
                         d.SelectionState == SelectionState.Checked || d.SelectionState == SelectionState.Indeterminate))
                indexDirectory._directories.Add(directory.CloneSelectedItems(indexDirectory));
        }

        // Totals come only from the kept children. For example, kept files of 10 and 20 bytes and
        // one subdirectory clone with Size 100 and Items 3 give Size 130 and Items 5.
        indexDirectory.Size = indexDirectory.Directories.Sum(directory => (directory as IndexDirectory)?.Size ?? 0) +
                              indexDirectory.Files.Sum(file => file.FileInformation.Size);
        indexDirectory.Items =
            indexDirectory.Directories.Sum(directory => (directory as IndexDirectory)?.Items ?? 0) +
            indexDirectory.Files.Count;
        indexDirectory.PersistToJson();
        return indexDirectory;
    }


    protected virtual void NotifyParentOfIndexThreshold(int counter)
    {
        // This only forwards the count up the chain and stops at a node without a parent. Any real
        // handling needs an override.
        if (Parent != null) ((IndexDirectory)Parent).NotifyParentOfIndexThreshold(counter);
    }

    public IndexFile Find(string path)
    {
        // Children are loaded before searching.
        IndexIterator.Load(this);
        var lastSection = Path.GetFileName(path);

        // For "a\b\c.txt": lastSection is "c.txt" and folders is ["a","b"]. Subdirectory "a" is
        // searched for "b\c.txt", and so on, until a bare name is matched against Files. A missing
        // folder or file gives null.
        if (lastSection == path)
        {
            return (IndexFile)Files.FirstOrDefault(file => file.Name == path);
        }

        var partDirectory = Path.GetDirectoryName(path);
        string[] folders = partDirectory.Split('\\', StringSplitOptions.RemoveEmptyEntries);

        var subDir =
            (IndexDirectory)Directories.FirstOrDefault(directory =>
                directory.Name == folders[0]);

        if (subDir != null)
        {
            var remainingPath = string.Join('\\', folders.Skip(1));
            remainingPath = Path.Join(remainingPath, lastSection);
            return subDir.Find(remainingPath);
        }

        return null;
    }

    /// <summary>
    /// Returns bytes, file count, folder count, and the name of the last item counted. A checked
    /// subdirectory counts as one folder with its whole Size. Indeterminate ones are recursed into.
    /// Unchecked items are skipped.
    /// </summary>
    public static (long, int, int, string) GetSizeFilesAndFolders(IndexDirectory directory)
    {
        (long, int, int, string) totals = (0, 0, 0, string.Empty);
        // Process checked files
        foreach (IndexFile file in directory.Files.Where(file => file.SelectionState == SelectionState.Checked))
        {
            totals.Item1 += file.FileInformation.Size;
            totals.Item2 += 1;
            totals.Item4 = file.Name;
        }

        // Process subdirectories with all checked
        foreach (IndexDirectory subDirectory in
                 directory.Directories.Where(
                     subDirectory => subDirectory.SelectionState == SelectionState.Checked)
                )
        {
            totals.Item1 += subDirectory.Size;
            totals.Item3 += 1;
            totals.Item4 = subDirectory.Name;
        }

        // Recursively process subdirectories in an indeterminate state
        foreach (IndexDirectory subDirectory in
                 directory.Directories
                     .Where(subDirectory => subDirectory.SelectionState == SelectionState.Indeterminate))
        {
            (long subSize, int subFiles, int subDirs, string scopedName) subDirData =
                GetSizeFilesAndFolders(subDirectory);
            totals.Item1 += subDirData.subSize;
            totals.Item2 += subDirData.subFiles;
            totals.Item3 += subDirData.subDirs;
            // Overwritten after every recursion, even when that returns an empty name.
            totals.Item4 = subDirData.scopedName;
        }

        return totals;
    }

    /// <summary>
    /// Prunes this tree in place. Unchecked items are removed. A checked subdirectory gets its
    /// catalog folder copied into its JSON folder. Indeterminate ones are handled recursively. An
    /// exception is logged and ends only that loop.
    /// </summary>
    public void PersistBasedOnSelectionState()
    {
        if (_files != null)
        {
            try
            {
                // Goes backwards so RemoveAt does not shift entries not yet visited.
                for (var i = Files.Count - 1; i >= 0; i--)
                {
                    var file = (IndexFile)Files[i];
                    if (file.SelectionState == SelectionState.Unchecked)
                    {
                        Files.RemoveAt(i);
                        Size -= file.FileInformation.Size;
                        Items--;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
            }
        }

        if (_directories != null)
        {
            try
            {
                for (var i = Directories.Count - 1; i >= 0; i--)
                {
                    var directory = (IndexDirectory)Directories[i];
                    if (directory.SelectionState == SelectionState.Unchecked)
                    {
                        Directories.RemoveAt(i);
                        Size -= directory.Size;
                        Items -= directory.Items;
                    }
                    else if (directory.SelectionState == SelectionState.Checked)
                    {
                        CopyFolderFromCatalogToTemp(directory);
                    }
                    else if (directory.SelectionState == SelectionState.Indeterminate)
                    {
                        directory.PersistBasedOnSelectionState();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
            }
        }

        // Totals are recomputed from what remains, so they hold even if a loop stopped early.
        Size = Directories.Sum(directory => (directory as IndexDirectory)?.Size ?? 0) +
               Files.Sum(file => file.FileInformation.Size);
        Items = Directories.Sum(directory => (directory as IndexDirectory)?.Items ?? 0) + Files.Count;
        PersistToJson();
    }

    private void CopyFolderFromCatalogToTemp(IndexDirectory directory)
    {
        // For "E:\Photos\Trip", folderAndBelow is "Photos\Trip". The source is the catalogs
        // folder, then the drive's volume label, then "Current", then "Photos\Trip".
        var parentFolders = directory.FullPath.Split('\\', StringSplitOptions.None);
        var folderAndBelow = string.Join('\\', parentFolders.Skip(1).ToArray());
        var volumeName = new DriveInfo(directory.FullPath).VolumeLabel;
        var sourcePath = Path.Combine(SettingProvider.Instance.CanisterCatalogsFolder,
            volumeName, "Current", folderAndBelow);
        var targetPath = directory.JsonFolderPath;
        FileFolderHelper.CreatePath(targetPath);
        FileFolderHelper.CopyFilesRecursively(sourcePath, targetPath);
    }


    public string JsonLocation()
    {
        // Each directory keeps its cache as content.json inside its own JsonFolderPath.
        return Path.Combine(JsonFolderPath, "content.json");
    }

    public void Update()
    {
        // FilesHaveChanged is not cleared here, so each call writes again until something resets
        // it.
        if (FilesHaveChanged) PersistToJson();
    }


    public void RetrieveFilesAndFoldersFromJson()
    {
        // If deserialization gives null, the current lists are left as they were.
        var indexDirectory = Serializer.DeserializeIndexDirectory(File.ReadAllText(JsonLocation()));
        if (indexDirectory != null)
        {
            _files = indexDirectory.Files;
            foreach (IndexFile file in _files)
            {
                file.Parent = this;
                // Reparents each loaded child to this node and pushes this node's selection state
                // down to it.
                file.ParentSelectionChanged(SelectionState);
            }

            _directories = indexDirectory.Directories;
            foreach (IndexDirectory directory in _directories)
            {
                directory.Parent = this;
                directory.ParentSelectionChanged(SelectionState);
            }
        }
    }

    public void RetrieveFilesAndFolders()
    {
        // Fresh lists replace any earlier contents. If an exception occurs, whatever was added
        // before it is kept.
        _files = new List<IIndexFile>();
        _directories = new List<IIndexDirectory>();
        try
        {
            var path = ContentPath();
            if (FileFolderHelper.GetFilesFromDirectory(path, out var files, out _, out var errors))
            {
                foreach (var file in files)
                {
                    if (!IndexUtility.PassesBlackListFilterForFiles(file)) continue;
                    _files.Add(new IndexFile(file, this));
                    _counter++;
                    // With a step of 100 and 250 files that pass the filter, parents get 100 and
                    // 100, then the final call below sends the remaining 50.
                    if (_counter % SettingProvider.UI_ENUMERATION_STEP != 0) continue;
                    NotifyParentOfIndexThreshold(_counter);
                    _counter = 0;
                }

                if (!string.IsNullOrEmpty(errors))
                {
                    Logger.Debug(errors);
                }

                NotifyParentOfIndexThreshold(_counter);
            }

            if (FileFolderHelper.GetDirectoriesFromDirectory(path, out var directories, out _, out var directoryErrors))
            {
                if (directories.Length > 0)
                {
                    foreach (var directory in directories)
                        if (IndexUtility.PassesBlackListFilter(directory))
                            _directories.Add(new IndexDirectory(directory, this));
                }

                if (!string.IsNullOrEmpty(directoryErrors))
                {
                    Logger.Debug(directoryErrors);
                }
            }
            // A folder with no subfolders starts the size roll-up straight away. Others wait for
            // their children to call ChildSizeChanged.
            if (_directories.Count == 0)
                ChildSizeChanged();
        }
        catch (Exception e)
        {
            Logger.Debug(e.Message);
        }
    }

    /// <summary>The folder on disk: the path below its root, percent-encoded for LTFS.</summary>
    protected virtual string ContentPath()
    {
        // Name was decoded when the node was built, so the path below the root is encoded again to
        // address the real folder.
        var root = Path.GetPathRoot(FullPath);
        var percent = Percent
            .Encode(Path.GetRelativePath(root, FullPath), Percent.EncodeType.LTFS).TrimStart('\\');
        return Path.Join(root, percent);
    }

    public void ChildSizeChanged()
    {
        // Waits while any subdirectory is still unsized. All is true on an empty list, so leaves
        // go on. A child that is not an IndexDirectory counts as sized with 0.
        if (!Directories.All(directory => (directory as IndexDirectory)?.Size != -1)) return;
        Size = Directories.Sum(directory => (directory as IndexDirectory)?.Size ?? 0) +
               Files.Sum(file => file.FileInformation.Size);
        Items = Directories.Sum(directory => (directory as IndexDirectory)?.Items ?? 0) + Files.Count;
        // After persisting, the parent is asked to recompute. It goes ahead once its last unsized
        // child is done, so totals cascade to the root.
        PersistToJson();
        ((IndexDirectory)Parent)?.ChildSizeChanged();
    }

    private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);
}
