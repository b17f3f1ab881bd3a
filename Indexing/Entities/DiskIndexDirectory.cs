/*
 * Represents one folder of a disk index and fills its child lists on demand, either from a saved
 * JSON snapshot or by listing the folder on disk. The constructor only records the folder's name,
 * security data and the parent's selection state; nothing is listed until LoadContents runs. A
 * disk listing filters files and subfolders through IndexUtility's blacklist and reports accepted
 * file counts to the parent in batches.
 */
using System.Security.AccessControl;
using Indexing.Entities;
using FenleNex.Win.Canister.Utilities.Encoding;
using FenleNex.Win.SharedDependencies.Utilities.FileSystem;
using FenleNex.Win.Canister.Utilities.CanisterSettings;

namespace FenleNex.Win.Canister.Utilities.Indexing.Entities
{
    [Serializable]
    public class DiskIndexDirectory : IndexDirectory,
        SharedDependencies.StorageBrowser.Indexing.IIndexDirectory,
        SharedDependencies.StorageBrowser.Indexing.IIndexItem,
        System.ComponentModel.INotifyPropertyChanged
    {
        #region Constructors

        /// <summary>
        /// Leaves every field at its default; instances made this way get Parent and selection
        /// state only when a containing directory assigns them, as RetrieveFilesAndFoldersFromJson
        /// does.
        /// </summary>
        public DiskIndexDirectory()
        {
        }

        public DiskIndexDirectory(string directory, IndexDirectory parent = null)
        {
            #region Information

            FileInfo fileInfo = new FileInfo(directory);
            DirectoryInfo directoryInfo = new DirectoryInfo(directory);

            // Percent.Decode is applied to the last path segment only, and leading backslashes are
            // trimmed, so a name never starts with one.
            Name = Percent.Decode(fileInfo.Name).TrimStart('\\');
            Parent = parent;    // Assign parent
            Size = -1;

            DirectorySecurity fileSystemSecurity = null;
            // Reading the ACL can throw; any failure is swallowed and null security is passed on,
            // so construction still completes.
            try
            {
                fileSystemSecurity = directoryInfo.GetAccessControl();
            }
            catch {}
            DirectoryInformation = new SharedDependencies.StorageBrowser.FileSystemInfo.DirectoryInformation(fileInfo, fileSystemSecurity);

            #endregion

            // A child starts with its parent's selection state; a root keeps the default.
            if (parent != null)
            {
                _selectionState = parent.SelectionState;
            }

            #region Counter

            _counter = 0;

            #endregion
        }

        #endregion

        #region Fields

        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(
            System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType);

        #endregion

        #region Retrieval

        /// <summary>
        /// A JSON snapshot at JsonLocation(), when present, wins over a live disk listing; with an
        /// empty FullPath nothing is loaded. The body has no await, so the work is done before the
        /// returned task completes.
        /// </summary>
        public override async Task LoadContents()
        {
            if (!string.IsNullOrEmpty(FullPath))
            {
                if (File.Exists(JsonLocation()))
                {
                    RetrieveFilesAndFoldersFromJson();
                }
                else
                {
                    RetrieveFilesAndFolders();
                }
            }
        }

        /// <summary>
        /// A null deserialization result leaves the current child lists untouched.
        /// </summary>
        public void RetrieveFilesAndFoldersFromJson()
        {
            var directory = Serializer.DeserializeIndexDirectory(File.ReadAllText(JsonLocation()));
            
            if (directory != null)
            {
                _files = directory.Files;
                // Deserialized children carry no link to this object, so each is re-parented and
                // told the current selection state.
                foreach (IndexFile file in _files)
                {
                    file.Parent = this;
                    file.ParentSelectionChanged(SelectionState);
                }

                _directories = directory.Directories;
                // The foreach casts each entry to DiskIndexDirectory, so a snapshot holding
                // another directory type throws InvalidCastException here.
                foreach (DiskIndexDirectory subDirectory in _directories)
                {
                    subDirectory.Parent = this;
                    subDirectory.ParentSelectionChanged(SelectionState);
                }
            }
        }

        /// <summary>
        /// Fresh lists are created first, so a rescan replaces earlier results. Subfolders are only
        /// constructed, not listed. Any exception is logged at debug level and swallowed, keeping
        /// whatever was added so far.
        /// </summary>
        public void RetrieveFilesAndFolders()
        {
            _files = new List<FenleNex.Win.SharedDependencies.StorageBrowser.Indexing.IIndexFile>();
            _directories = new List<FenleNex.Win.SharedDependencies.StorageBrowser.Indexing.IIndexDirectory>();

            try
            {
                #region Files

                // Files
                if (FileFolderHelper.GetFilesFromDirectory(FullPath,
                    out string[] outFiles, out _,
                    out string errors, false, ""))
                {
                    foreach (var file in outFiles)
                    {
                        // exclude blacklisted files
                        if (IndexUtility.PassesBlackListFilterForFiles(file))
                        {
                            IndexFile diskIndexFile = new IndexFile(file, this);
                            _files.Add(diskIndexFile);

                            #region Counting

                            // With UI_ENUMERATION_STEP at 100 and 250 accepted files, the parent
                            // is told 100, then 100, and the call after the loop reports the
                            // remaining 50.
                            _counter++;
                            if (_counter % SettingProvider.UI_ENUMERATION_STEP == 0)
                            {
                                NotifyParentOfIndexThreshold(_counter);
                                _counter = 0;
                            }
                            #endregion
                        }
                        
                    }

                    if (!string.IsNullOrEmpty(errors))
                    {
                        Logger.Debug(errors);
                    }

                    NotifyParentOfIndexThreshold(_counter);
                }
                
                #endregion

                #region Folders

                if (FileFolderHelper.GetDirectoriesFromDirectory(FullPath,
                    out string[] outDirectories, out _,
                    out string directoryErrors, false, ""))
                {
                    if (outDirectories.Length > 0)
                    {
                        foreach (string outDirectory in outDirectories)
                        {
                            // we apply the blacklist filter here 
                            if (IndexUtility.PassesBlackListFilter(outDirectory))
                            {
                                DiskIndexDirectory directory = new DiskIndexDirectory(outDirectory, this);
                                _directories.Add(directory);
                            }
                        }
                    }

                    if (!string.IsNullOrEmpty(directoryErrors))
                    {
                        Logger.Debug(directoryErrors);
                    }
                }
                if (_directories.Count == 0) // no subdirectories (only blacklisted ones, or none listed): update info and selection
                {
                    ChildSizeChanged();
                }
                #endregion
            }
            catch (Exception ex)
            {
                Logger.Debug(ex.Message);
            }
        }

        #endregion

        #region Selection

        /// <summary>
        /// Explicit interface implementation forwarding to the class's own GetPath, so callers
        /// holding an IIndexItem reach the same path logic.
        /// </summary>
        string SharedDependencies.StorageBrowser.Indexing.IIndexItem.GetPath()
        {
            return GetPath();
        }

        #endregion

        #region Fields

        /// <summary>
        /// nb files since last update
        /// </summary>
        private int _counter;

        #endregion
    }
}
