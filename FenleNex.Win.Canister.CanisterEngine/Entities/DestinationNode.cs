/*
 * Wraps a node as a transfer destination and prepares its index root. For tape (LTO) destinations
 * it copies the cached JSON index into a temp folder keyed by this node's Identifier. For a tape
 * subfolder it also seeds Size and Items from an existing index file, persists the index and
 * signals the node's clone event. Other node types reuse the node's index root directly. Both
 * paths then clear the cloning flag, end the preparing state and raise the index-cloned
 * notification.
 */
using Indexing.Entities;

using FenleNex.Win.Canister.CanisterEngine.Enums;
using FenleNex.Win.Canister.CanisterEngine.Interfaces;
using FenleNex.Win.Canister.HardwareInterface.Interfaces;
using FenleNex.Win.Canister.Utilities.CanisterSettings;
using FenleNex.Win.Canister.Utilities.Indexing.Entities;
using FenleNex.Win.SharedDependencies.StorageBrowser.Indexing;
using FenleNex.Win.SharedDependencies.Utilities.FileSystem;

namespace FenleNex.Win.Canister.CanisterEngine.Entities;

public class DestinationNode : TransferNode
{
    public string DestinationRoot { get; }
    public string DestinationFolder { get; }
    public string TransferLoggingIdentifier { get; }
    public ILtoDrive? LtoDrive { get; }

    public DestinationNode(INode node) : base(node)
    {
        TransferLoggingIdentifier = $"({_node.VolumeLabel}) ";
        DestinationPath = _node.DestinationPath;
        // For non-LTO nodes DriveInfo must be set, because its Name becomes the root.
        DestinationRoot = NodeType == NodeType.LTO ? _node.VolumeLabel! : DriveInfo!.Name;
        // Removing three characters strips a drive prefix, so "D:\Backups\Day1" becomes
        // "Backups\Day1"; a non-empty path shorter than three characters would throw.
        DestinationFolder = string.IsNullOrEmpty(node.DestinationPath) ? string.Empty
                                                                       : node.DestinationPath.Remove(0, 3);

        if (_node is LtoNode ltoNode)
        {
            LtoDrive = ltoNode.LtoDrive;
        }
    }

    protected override void ProcessIndexRoot()
    {
        if (NodeType == NodeType.LTO)
        {
            SetNodePreparing(true);

            if (string.IsNullOrEmpty(DestinationFolder))
            {
                // No destination folder: the whole tape is the destination.
                var sourceTapeIndex = (TapeIndex)_node.IndexRoot!;
                var cachedJsonFolder = sourceTapeIndex.JsonFolderPath;
                // The temp folder is keyed by Identifier, so separate destination nodes on the
                // same tape clone into separate folders.
                var cloneFolder = Path.Combine(SettingProvider.Instance.CanisterTempFolder, $"Tape_{Identifier}", _node.VolumeLabel!);

                // The clone folder is always wiped and recreated, so JSON from an earlier run
                // never mixes with the fresh copy, even when there is no cache to copy.
                FileFolderHelper.RemovePath(cloneFolder, true);
                FileFolderHelper.CreatePath(cloneFolder);

                if (Directory.Exists(cachedJsonFolder))
                {
                    FileFolderHelper.CopyFilesRecursively(cachedJsonFolder, cloneFolder);
                }

                IndexRoot = new TapeIndex(sourceTapeIndex.Name)
                {
                    JsonFolderPath = cloneFolder
                };
            }
            else
            {
                // Unlike the whole-tape branch, the cache is read from the catalog folder for this
                // destination path; see GetSourceFolderPath.
                var cachedJsonFolder = GetSourceFolderPath(_node.VolumeLabel!, DestinationPath!);
                var cloneFolder = Path.Combine(SettingProvider.Instance.CanisterTempFolder, $"Tape_{Identifier}", Path.GetFileName(DestinationPath!));

                // Here the clone folder is reset only when a cached folder exists, so an earlier
                // clone stays in place otherwise.
                if (Directory.Exists(cachedJsonFolder))
                {
                    FileFolderHelper.RemovePath(cloneFolder, true);
                    FileFolderHelper.CreatePath(cloneFolder);
                    FileFolderHelper.CopyFilesRecursively(cachedJsonFolder, cloneFolder);
                }

                var tapeIndex = new TapeIndex(DestinationPath!)
                {
                    JsonFolderPath = cloneFolder
                };

                // Jdx may not exist if the node is part of a multi-destination transfer (i.e. backup node)
                // Therefore we fetch Size/Items from existing jdx (if exists)
                if (File.Exists(tapeIndex.JsonLocation()))
                {
                    var stored = Serializer.DeserializeIndexDirectory(File.ReadAllText(tapeIndex.JsonLocation()));
                    tapeIndex.Size = stored.Size;
                    tapeIndex.Items = stored.Items;
                }

                // This is required to make sure same destinationpath, in multi-destination transfer, don't
                // have conflicted Size and Items data saved in the same jdx file.
                // whichever thread finishes last, wins.
                tapeIndex.PersistToJson();

                IndexRoot = tapeIndex;
            }

            // Signal that the clone is ready.
            _node.IndexClonedEvent?.Set();
        }
        else
        {
            IndexRoot = _node.IndexRoot;
        }

        // These steps run for both tape and non-tape nodes, and they run before OnIndexCloned, so
        // the node is no longer marked as cloning or preparing when the notification fires.
        CloningIndexRootInProgress = false;
        SetNodePreparing(false);
        OnIndexCloned();
    }

    private static string GetSourceFolderPath(string tapeName, string destinationPath)
    {
        // The first backslash segment is dropped: tape "T1" with "Lib\Proj\Day1" gives
        // CanisterCatalogsFolder\T1\Current\Proj\Day1.
        var parts = destinationPath.Split('\\');
        var pathNoLibrary = string.Join('\\', parts.Skip(1).ToArray());

        return Path.Combine(SettingProvider.Instance.CanisterCatalogsFolder, tapeName, "Current", pathNoLibrary);
    }
}
