/*
 * Prepares the index a transfer reads from a source node, giving the transfer its own copy keyed
 * by Identifier when needed. For tape nodes the index JSON is always copied, or partly cloned,
 * into a temp folder. For disk nodes it is copied beside the original only when simultaneous
 * archives are enabled, and otherwise shared. Completion is signalled through the node's event
 * (tape only) and OnIndexCloned.
 */
using FenleNex.Win.Canister.CanisterEngine.Enums;
using FenleNex.Win.Canister.CanisterEngine.Interfaces;
using FenleNex.Win.Canister.Utilities.CanisterSettings;
using Indexing.Entities;
using FenleNex.Win.Canister.Utilities.Indexing.Entities;
using FenleNex.Win.SharedDependencies.Utilities.FileSystem;
using System.IO;

namespace FenleNex.Win.Canister.CanisterEngine.Entities
{
    public class SourceNode : TransferNode
    {
        public SourceNode(INode node) : base(node)
        {
            // Tape sources are described by their volume label; other nodes supply their own
            // description.
            SourceDescription = NodeType == NodeType.LTO ? _node.VolumeLabel : _node.SourceDescription;
        }

        protected override void ProcessIndexRoot()
        {
            if (NodeType == NodeType.LTO)
            {
                SetNodePreparing(true);

                var tapeIndex = (TapeIndex)_node.IndexRoot;
                var jsonFolderPath = tapeIndex.JsonFolderPath;
                // The path is the canister temp folder plus Tape_<Identifier> plus the volume
                // label, so two transfers of one tape don't share files; leftovers from an earlier
                // run are removed first.
                var tempTapeIndexPath = Path.Combine(SettingProvider.Instance.CanisterTempFolder, $"Tape_{Identifier}", _node.VolumeLabel);

                FileFolderHelper.RemovePath(tempTapeIndexPath, ignoreErrors: true);

                if (tapeIndex.SelectionState == SharedDependencies.StorageBrowser.Entities.SelectionState.Partial)
                {
                    // A partial selection clones only the selected items into the temp path.
                    IndexRoot = tapeIndex.CloneSelectedItems(tempTapeIndexPath);
                }
                else
                {
                    FileFolderHelper.CreatePath(tempTapeIndexPath);
                    FileFolderHelper.CopyFilesRecursively(jsonFolderPath, tempTapeIndexPath);

                    // The new index reads JSON from the copy but reuses the original's Items and
                    // Size.
                    IndexRoot = new TapeIndex(tapeIndex.Name)
                    {
                        JsonFolderPath = tempTapeIndexPath,
                        Items = tapeIndex.Items,
                        Size = tapeIndex.Size
                    };
                }

                // Tells whatever waits on the node's event, if one is attached, that the tape
                // index has been cloned.
                _node.IndexClonedEvent?.Set();
            }
            else
            {
                if (_simultaneousArchives)
                {
                    var diskIndex = (DiskIndex)_node.IndexRoot;
                    var jsonFolderPath = diskIndex.JsonFolderPath;
                    // For a JsonFolderPath of C:\idx\Vol1 and Identifier 7 this gives C:\idx_7;
                    // with a Name of D:\Archive the copy goes to C:\idx_7\Archive.
                    var tempJsonPath = $"{Directory.GetParent(diskIndex.JsonFolderPath).FullName}_{Identifier}";
                    var tempJsonFolderPath = Path.Combine(tempJsonPath, Path.GetFileName(diskIndex.Name));

                    FileFolderHelper.CreatePath(tempJsonFolderPath);
                    FileFolderHelper.CopyFilesRecursively(jsonFolderPath, tempJsonFolderPath);

                    IndexRoot = diskIndex.Clone(tempJsonFolderPath);
                }
                else
                {
                    // Without simultaneous archives the node's index is shared, not copied.
                    IndexRoot = _node.IndexRoot;
                }
            }

            // Cleared before OnIndexCloned, so its listeners see preparation as finished.
            CloningIndexRootInProgress = false;
            SetNodePreparing(false);
            OnIndexCloned();
        }
    }
}
