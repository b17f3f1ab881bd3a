/*
 * Represents a drive chosen as a transfer node, optionally narrowed to selected files and folders.
 * Assigning the selection sets the node type, counts selected files and folders, recomputes the
 * common path and raises a property change; the displayed label follows from that type.
 * CreateIndexRootAsync builds a disk index on a worker thread, persists its JSON under a per-node
 * temp folder and forwards item counts; the result becomes IndexRoot only when the build was not
 * cancelled. CancelIndexing stops a running build and deletes that temp folder.
 */
using Indexing.Entities;

using log4net;
using FenleNex.Win.SharedDependencies.Utilities.FileSystem;
using FenleNex.Win.Canister.CanisterEngine.Entities;
using FenleNex.Win.Canister.CanisterEngine.Enums;
using FenleNex.Win.Canister.Utilities.Indexing;
using System.Diagnostics;
using FenleNex.Win.Canister.Utilities.Indexing.Entities;
using FenleNex.Win.Canister.Utilities.CanisterSettings;

namespace FenleNex.Win.Canister.CanisterEngine.Entities;

public class DiskNode : Node
{
    private string[]? _paths;

    public int SelectedFileCount { get; private set; }
    public int SelectedFolderCount { get; private set; }
    public string[]? Paths
    {
        get => _paths;
        set
        {
            _paths = value;

            // A single selection equal to the drive root counts as the whole drive: "E:\" trimmed
            // to "E:" matches Name "E:\" with its backslash removed, so the paths are cleared.
            if (_paths?.Length == 1 && _paths[0].TrimEnd('\\') == DriveInfo!.Name.Replace("\\", string.Empty))
            {
                _paths = null;
            }

            var selectedFiles = 0;
            var selectedFolders = 0;

            // The branches are tested in order. For several paths the mixed check runs first, and
            // it fills both counts. For a single path both counts stay zero. If no branch matches,
            // NodeType keeps its earlier value.
            if (_paths == null || _paths.Length == 0)
            {
                NodeType = NodeType.DISK;
            }
            else if (_paths.Length == 1 && _paths.ContainsFiles())
            {
                NodeType = NodeType.FILE;
            }
            else if (_paths.Length == 1 && _paths.ContainsFolders())
            {
                NodeType = NodeType.FOLDER;
            }
            else if (_paths.Length > 1 && _paths.ContainsFiles(out selectedFiles) && _paths.ContainsFolders(out selectedFolders))
            {
                NodeType = NodeType.MIXEDCOLLECTION;
            }
            else if (_paths.Length > 1 && _paths.ContainsFiles(out selectedFiles))
            {
                NodeType = NodeType.FILECOLLECTION;
            }
            else if (_paths.Length > 1 && _paths.ContainsFolders(out selectedFolders))
            {
                NodeType = NodeType.FOLDERCOLLECTION;
            }

            SelectedFileCount = selectedFiles;
            SelectedFolderCount = selectedFolders;

            SetCommonPathFromSelectedItems();

            OnPropertyChanged();
        }
    }

    private bool IsMappedNetworkDrive()
    {
        return DriveInfo?.DriveType == DriveType.Network;
    }

    /// <summary>
    /// This property is true if canister has mapped the network drive.
    /// </summary>
    public bool IsMappedByCanister { get; private set; }
    
    /// <summary>
    /// For example, one selected file gives "1 file", and three files plus one folder give "3 files
    /// &amp; 1 folder".
    /// </summary>
    public override string StandardLabel => NodeType switch
    { 
        NodeType.DISK => DriveInfo!.VolumeLabel,
        NodeType.FILE => Path.GetFileName(Paths![0]),
        NodeType.FOLDER => Path.GetFileName(Paths![0]),
        NodeType.FILECOLLECTION => $"{SelectedFileCount} file{(SelectedFileCount == 1 ? "" : "s")}",
        NodeType.FOLDERCOLLECTION => $"{SelectedFolderCount} folder{(SelectedFolderCount == 1 ? "" : "s")}",
        NodeType.MIXEDCOLLECTION => $"{SelectedFileCount} file{(SelectedFileCount == 1 ? "" : "s")} & {SelectedFolderCount} folder{(SelectedFolderCount == 1 ? "" : "s")}",
        _ => string.Empty
    };

    public DiskNode(DriveInfo driveInfo, string[]? paths, bool mappedByCanister = false)
    {
        // DriveInfo is assigned first because the Paths setter reads DriveInfo.Name.
        DriveInfo = driveInfo;

        if (paths != null)
        { 
            // If every path is its own root, such as "C:\", nothing specific was chosen. In every
            // branch the setter still runs and sets NodeType, the counts and CommonPath.
            if (paths.All(path => Path.GetPathRoot(path).Equals(path))) //This should only be true for whole paths, no file or folder selected
            {
                Paths = null;
            }
            else
            {
                Paths = paths;
            }
        }
        else
        {
            Paths = paths; //This will be null
        }

        // Identifier is set after Paths, and the temp folder names for indexing are built from it.
        Identifier = Guid.NewGuid();

        IsMappedByCanister = mappedByCanister;
    }

    public void ShowInExplorer()
    {
        if (CommonPath.FileOrFolderExists())
        {
            CommonPath.ShowFileOrFolderInExplorer();
        }
        else
        {
            // When the common path no longer exists, the drive root opens in Explorer instead.
            Process.Start("Explorer.exe", DriveInfo!.Name);
        }
    }

    public void DisconnectIfMappedNetworkDrive()
    {
        // A drive is disconnected only when it is a network drive that Canister mapped itself. A
        // failure is logged at debug level and swallowed.
        if (IsMappedNetworkDrive() && IsMappedByCanister && DriveInfo != null)
        {
            Logger.Debug("Trying to disconnect network drive (mapped by Canister)");
            // The trailing separator is removed, so "Z:\" becomes "Z:".
            var fileRoot = DriveInfo.Name.TrimEnd('\\');

            try
            {
                NetworkPathHelper.DisconnectNetworkDrive(fileRoot, force: true);
            }
            catch (Exception ex)
            {
                // Could not disconnect network drive, therefore just log it to ilog (file-log) with debug level
                Logger.Debug($"Exception while disconnecting network drive {fileRoot}: {ex.Message}");
            }
        }
    }

    private void SetCommonPathFromSelectedItems()
    {
        // With no selection the drive root is used; otherwise the selected paths' common path is
        // used.
        CommonPath = Paths == null || Paths.Length == 0 ? DriveInfo!.Name : Paths.GetCommonPath();
    }

    /// <summary>
    /// Cancellation called before indexing has completed
    /// </summary>
    public void CancelIndexing()
    {
        if (IndexingInProgress)
        {
            _ctsIndexBuilding?.Cancel();
            IndexingInProgress = false;
        }

        // The temp folder is deleted even when no indexing was running.
        FileFolderHelper.RemovePath(Path.Combine(SettingProvider.Instance.CanisterTempFolder, $"Disk_{Identifier}"), true);
    }

    private void DiskIndex_ItemCounterUpdated(object? sender, int e)
    {
        ItemCounter = e;
    }

    public async Task CreateIndexRootAsync()
    {
        IndexingInProgress = true;
        // Each call creates a new token source, so CancelIndexing only affects the latest build.
        _ctsIndexBuilding = new CancellationTokenSource();

        DiskIndex? diskIndex = null;

        try
        {
            await Task.Run(() =>
            {
                diskIndex = IndexUtility.CreateDiskIndex(CommonPath, Paths);
                diskIndex.ItemCounterUpdated += DiskIndex_ItemCounterUpdated;

                diskIndex.JsonFolderPath = Path.Combine(SettingProvider.Instance.CanisterTempFolder, $"Disk_{Identifier}", Path.GetFileName(diskIndex.Name));
                diskIndex.PersistToJson(); //We need to persist the folder before we update the item counter
                // Indexing reports progress through ItemCounterUpdated, which updates ItemCounter,
                // and it stops when the token is cancelled.
                IndexUtility.IndexDisk(diskIndex, _ctsIndexBuilding.Token);
            });
        }
        finally
        {
            // The flag is cleared even if indexing throws, and the exception still reaches the
            // caller.
            IndexingInProgress = false;
        }

        // After cancellation IndexRoot keeps its previous value, and the partial index is
        // discarded.
        if (!_ctsIndexBuilding.IsCancellationRequested)
        {
            IndexRoot = diskIndex;
        }
    }
}
