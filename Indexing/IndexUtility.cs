/*
 * Static helpers that build, size, cache and filter index trees for disks and tapes. The Index
 * methods walk an index's file iterator to total file sizes, honouring a cancellation token;
 * CreateFileIndex does the same for a root path and returns the tree as JSON. Tape catalogs live
 * under the configured catalogs folder as tapeName\Current, with older copies moved to
 * tapeName\History by MoveCatalogIfAlreadyExists, and are reloaded through GetTapeIndex or
 * CreateSubIndex. SaveFileIndexJson writes a JSON index and keeps timestamped copies beside it
 * only when the content changed. The blacklist helpers decide which files and folders a scan
 * skips.
 */
using System.IO.Compression;
using System.Text.RegularExpressions;
using System.Web;
using Indexing.Entities;
using Indexing.Entities.Blacklist;
using Newtonsoft.Json;
using FenleNex.Win.Canister.Utilities.ApplicationData;
using FenleNex.Win.Canister.Utilities.CanisterSettings;
using FenleNex.Win.Canister.Utilities.Indexing.Entities;
using FenleNex.Win.Canister.Utilities.Resources.Types;
using FenleNex.Win.SharedDependencies.StorageBrowser.Entities;
using FenleNex.Win.SharedDependencies.Utilities.FileSystem;

namespace FenleNex.Win.Canister.Utilities.Indexing
{
    public static class IndexUtility
    {
        #region Fields

        const string JsonExtension = ".json";
        /// <summary>
        /// This format yields 14-digit timestamps ordered from year down to seconds, so comparing
        /// them as numbers orders them by time; GetLatestBackupIndexFile relies on this.
        /// </summary>
        const string dateFormat = "yyyyMMddHHmmss";

        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(
            System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType);

        #endregion

        #region Indexing

        #region Disk

        /// <summary>
        /// Create Disk Index
        /// </summary>
        /// <param name="commonPath"></param>
        /// <param name="paths"></param>
        /// <returns></returns>
        public static DiskIndex CreateDiskIndex(string commonPath, string[] paths)
        {
            return new DiskIndex(commonPath, paths);
        }

        /// <summary>
        /// Index Disk
        /// </summary>
        /// <param name="diskIndex"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public static async Task IndexDisk(DiskIndex diskIndex, CancellationToken token)
        {
            // Sums the size of each file the iterator yields into diskIndex.Size. The token is
            // checked once per file; on cancellation or any other exception Size keeps its old
            // value and the error is only logged, so no exception leaves this method.
            try
            {
                Logger.Info("Indexing Disk - Start...");

                int count = 0;
                long size = 0;
                foreach (var file in diskIndex.GetIterator().TraverseFiles())
                {
                    token.ThrowIfCancellationRequested();
                    
                    count++;
                    size += file.FileInformation.Size;
                }

                diskIndex.Size = size;
                Logger.Info($"Indexing Disk - Finished... ({count} files)");
            }
            catch (Exception ex)
            {
                if (ex is OperationCanceledException)
                {
                    Logger.Info("Indexing Disk - Canceled...");
                }
                else
                {
                    Logger.Debug(ex.Message);
                }
            }
        }

        #endregion

        #region Tape

        /// <summary>
        /// Create Tape Index
        /// </summary>
        /// <param name="driveInfo"></param>
        /// <returns></returns>
        public static TapeIndex CreateTapeIndex(DriveInfo driveInfo)
        {
            // Drive names end in a backslash, so "E:\" becomes "E:" and the tape root has no
            // trailing separator.
            return new TapeIndex(driveInfo.Name.TrimEnd('\\'));
        }

        /// <summary>
        /// Create Tape Index
        /// </summary>
        /// <param name="root"></param>
        /// <returns></returns>
        public static TapeIndex CreateTapeIndex(string root)
        {
            return new TapeIndex(root);
        }

        /// <summary>
        /// Index Tape
        /// </summary>
        /// <param name="tapeIndex"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public static async Task IndexTape(TapeIndex tapeIndex, CancellationToken token)
        {
            // Same traversal and error handling as IndexDisk, applied to a tape index; the count
            // is only logged.
            try
            {
                Logger.Info("Indexing Tape - Start...");

                int count = 0;
                long size = 0;
                foreach (var file in tapeIndex.GetIterator().TraverseFiles())
                {
                    token.ThrowIfCancellationRequested();

                    count++;
                    size += file.FileInformation.Size;
                }

                tapeIndex.Size = size;
                Logger.Info($"Indexing Tape - Finished... ({count} files)");
            }
            catch (Exception ex)
            {
                if (ex is OperationCanceledException)
                {
                    Logger.Info("Indexing Tape - Canceled...");
                }
                else
                {
                    Logger.Debug(ex.Message);
                }
            }
        }

        #endregion

        #region SubIndexing

        /// <summary>
        /// Copies part of a stored tape catalog into tapeIndex.JsonFolderPath and reloads totals
        /// from it. The first path segment is dropped: for subPath "E:\a\b" the source is
        /// &lt;catalogs&gt;\tapeName\Current\a\b. A missing source does nothing, and any copy or
        /// parse failure is swallowed, leaving Size and Items unchanged.
        /// </summary>
        public static async Task CreateSubIndex(TapeIndex tapeIndex, string tapeName, string subPath)
        {
            // create the path
            string[] pathSegments = subPath.Split('\\');
            string finalPath = string.Join('\\', pathSegments.Skip(1).ToArray());
            string sourcePath = Path.Combine(SettingProvider.Instance.CanisterCatalogsFolder, tapeName, "Current", finalPath);
            if (Directory.Exists(sourcePath))
            {
                try
                {
                    string destinationFolder = tapeIndex.JsonFolderPath;
                    Directory.CreateDirectory(destinationFolder);
                    // File.Copy does not overwrite, so a same-named file already at the
                    // destination makes the copy throw and the catch below ends the load.
                    CopyFolder(sourcePath, destinationFolder);

                    // The totals are read from the copied JSON, so the copy has to finish before
                    // this read.
                    var directory = Serializer.DeserializeIndexDirectory(File.ReadAllText(tapeIndex.JsonLocation()));
                    tapeIndex.Size = directory.Size;
                    tapeIndex.Items = directory.Items;
                }
                catch (Exception)
                {
                    // ignored
                }
            }
        }

        /// <summary>
        /// Recursively mirrors sourceFolder into destinationFolder, files first and then each
        /// subfolder under the same name.
        /// </summary>
        private static void CopyFolder(string sourceFolder, string destinationFolder)
        {
            if (!Directory.Exists(destinationFolder))
            {
                Directory.CreateDirectory(destinationFolder);
            }

            string[] files = Directory.GetFiles(sourceFolder);
            foreach (string file in files)
            {
                string fileName = Path.GetFileName(file);
                string destinationFile = Path.Combine(destinationFolder, fileName);
                File.Copy(file, destinationFile);
            }

            string[] subFolders = Directory.GetDirectories(sourceFolder);
            foreach (string subFolder in subFolders)
            {
                string subFolderName = Path.GetFileName(subFolder);
                string destinationSubFolder = Path.Combine(destinationFolder, subFolderName);
                CopyFolder(subFolder, destinationSubFolder);
            }
        }

        #endregion

        #region Caching

        /// <summary>
        /// Load Tape Index
        /// </summary>
        /// <param name="volumeLabel"></param>
        /// <returns></returns>
        public static TapeIndex GetTapeIndex(string volumeLabel)
        {
            // Returns null only when no catalog folder exists for the label. Otherwise the index
            // is read from Current at JsonLocation(); a missing or unreadable JSON file throws out
            // of this method, since nothing here catches.
            if (Directory.Exists(Path.Combine(SettingProvider.Instance.CanisterCatalogsFolder, volumeLabel)))
            {
                string root = volumeLabel;
                string jsonFolderPath = Path.Combine(SettingProvider.Instance.CanisterCatalogsFolder, volumeLabel, "Current");
                TapeIndex tapeIndex = new TapeIndex(root)
                {
                    JsonFolderPath = jsonFolderPath,
                };
                var directory = Serializer.DeserializeIndexDirectory(File.ReadAllText(tapeIndex.JsonLocation()));

                tapeIndex.Size = directory.Size;
                tapeIndex.Items = directory.Items;

                return tapeIndex;
            }

            return null;
        }

        /// <summary>
        /// Archives the current catalog of a known tape: Current is renamed to
        /// History\&lt;yyyy-MM-dd_HHmmss&gt;, so the next save starts with no Current folder.
        /// Unknown tapes are left alone; a failed move, such as a name clash within the same
        /// second, is logged at debug level and ignored.
        /// </summary>
        public static void MoveCatalogIfAlreadyExists(string tapeName)
        {
            if (Directory.Exists(Path.Combine(SettingProvider.Instance.CanisterCatalogsFolder, tapeName)))
            {
                try
                {
                    // Existing jsonFolder - tape is known
                    string jsonFolder = Path.Combine(SettingProvider.Instance.CanisterCatalogsFolder, tapeName, "Current");
                    
                    // move to history folder
                    if (Directory.Exists(jsonFolder))
                    {
                        string history = Path.Combine(SettingProvider.Instance.CanisterCatalogsFolder, tapeName, "History");
                        Directory.CreateDirectory(history);

                        string historyDate = DateTime.Now.ToString("yyyy-MM-dd_HHmmss");
                        history = Path.Combine(SettingProvider.Instance.CanisterCatalogsFolder, tapeName, "History", historyDate);
                        Directory.Move(jsonFolder, history);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Debug(ex.Message);
                }
            }
        }

        #endregion

        #endregion
        #region File


        /// <summary>
        /// Walks every file under root to set Items and Size, then returns the serialized index.
        /// JsonFolderPath becomes the catalogs folder named after the volume label of the drive
        /// holding FullPath, with no Current subfolder. There is no cancellation here, and
        /// exceptions reach the caller.
        /// </summary>
        public static string CreateFileIndex(string root, string serial, bool writeIndented = true)
        {
            TapeIndex tapeIndex = new TapeIndex(root);
            tapeIndex.JsonFolderPath = Path.Combine(SettingProvider.Instance.CanisterCatalogsFolder, new DriveInfo(tapeIndex.FullPath).VolumeLabel);
            // The wording depends only on the mode: Archive logs Source, any other mode
            // Destination.
            Logger.Info($"Indexing {(SettingProvider.Instance.CanisterMode == CanisterMode.Archive ? "Source" : "Destination")} - Start...");

            int count = 0;
            long size = 0;
            foreach (var file in tapeIndex.GetIterator().TraverseFiles())
            {
                count++;
                size += file.FileInformation.Size;
            }

            tapeIndex.Items = count;
            tapeIndex.Size = size;

            Logger.Info($"Indexing {(SettingProvider.Instance.CanisterMode == CanisterMode.Archive ? "Source" : "Destination")} - Finished...");

            return Serializer.Serialize(tapeIndex);
        }

        /// <summary>
        /// Saves a given file index json as a file at path: `<paramref name="basePath"/> + <paramref name="fileIndexIdentifier"/>.json`
        /// </summary>
        /// <param name="fileIndexJson">The json as a formatted string.</param>
        /// <param name="fileIndexIdentifier">Normally equals the serial number of the device, but could be any string</param>
        /// <param name="basePath">Defaults to the Application Data Directory under the Sub-Folder 'Catalogs'.</param>
        public static FileInfo? SaveFileIndexJson(string fileIndexJson, string fileIndexIdentifier, string? basePath = null)
        {
            try
            {
                basePath ??= ApplicationData.CFW.AddSubDirectoryIfNotYetPresent(ApplicationData.CFW.GetOrCreateCanisterAppDataDir(), "Catalogs").FullName;
                var pathToFile = Path.Join(basePath, fileIndexIdentifier + JsonExtension);

                // WriteAllText overwrites any earlier index with this identifier; the backup step
                // runs afterwards and copies the file just written.
                File.WriteAllText(pathToFile, fileIndexJson);
                var fileInfo = new FileInfo(pathToFile);

                CreateBackupWithTimeStampIfChanged(basePath, fileIndexIdentifier, fileInfo);
                
                return fileInfo;
            }
            catch (Exception e)
            {
                // Any failure, in writing or in backing up, gives null, so a null result does not
                // tell whether the main file was written.
                Logger.Debug($"Error while creating and saving file index json:\n{e}");
                return null;
            }
        }

        /// <summary>
        /// Keeps history in &lt;basePath&gt;\&lt;identifier&gt;.history as
        /// &lt;identifier&gt;.&lt;14-digit timestamp&gt;.json. A copy is made only when no earlier
        /// backup exists or the newest one differs in text, so saving the same content twice adds
        /// nothing.
        /// </summary>
        private static void CreateBackupWithTimeStampIfChanged(
            string                basePath,
            string                fileIndexIdentifier,
            FileInfo              newIndexFile
        )
        {
            var backupFileName = $"{fileIndexIdentifier}.{DateTime.Now.ToString(dateFormat)}{JsonExtension}";
            var backupDirForFile = ApplicationData.CFW.AddSubDirectoryIfNotYetPresent(
                new DirectoryInfo(basePath),
                $"{fileIndexIdentifier}.history"
            );
            var backupFile = GetLatestBackupIndexFile(backupDirForFile);
            
            if (backupFile != null && FileContentsAreEqual(backupFile, newIndexFile))
            {
                return;
            }

            // Clashes within the same second are resolved by appending -x before the extension
            // once per clash: id.T.json, then id.T-x.json, then id.T-x-x.json.
            while (backupDirForFile.GetFiles().FirstOrDefault(file => file.Name == backupFileName) != null)
                // rename the file by adding '-x' to the end of the filename
            {
                var filenameWithoutExt = Path.GetFileNameWithoutExtension(backupFileName);

                backupFileName = $"{filenameWithoutExt}-x{JsonExtension}";
            }

            newIndexFile.CopyTo(Path.Join(backupDirForFile.FullName, backupFileName));
        }

        private static bool FileContentsAreEqual(FileInfo file0, FileInfo file1)
        {
            // Compares the full texts, so any difference, including whitespace or indentation,
            // counts as a change.
            return String.Equals(File.ReadAllText(file0.FullName), File.ReadAllText(file1.FullName));
        }

        /// <summary>
        /// Picks the file whose name ends in the largest 14-digit timestamp. Names whose last 14
        /// characters do not parse as a long are skipped, so the result is null for an empty folder
        /// or when none parse; a name shorter than 14 characters makes Substring throw.
        /// </summary>
        private static FileInfo? GetLatestBackupIndexFile(DirectoryInfo backupDirForFile)
        {
            FileInfo? fileWithLatestTimestamp = null;
            long      latestTimestamp         = 0;
            
            foreach (var file in backupDirForFile.GetFiles())
            {
                var filenameWithoutExt = Path.GetFileNameWithoutExtension(file.Name);
                var formatLength       = dateFormat.Length;

                if (long.TryParse(filenameWithoutExt.Substring(filenameWithoutExt.Length - formatLength, formatLength),
                        out var timestamp))
                {
                    if (timestamp > latestTimestamp)
                    {
                        latestTimestamp     = timestamp;
                        fileWithLatestTimestamp = file;
                    }
                }
            }

            return fileWithLatestTimestamp;
        }
        
        /// <summary>
        /// Built anew on each access. FolderName entries are matched against path segments by
        /// PassesFilter, FileName entries against the file name by PassesBlackListFilterForFiles,
        /// ignoring case in both.
        /// </summary>
        private static IEnumerable<IBlackList> BlackList
            => new List<IBlackList> {
                new FolderName("$RECYCLE.BIN"),
                new FolderName("System Volume Information"),
                new FolderName("HedgeEnabled"),
                new FolderName("."),
                new FolderName(".."),
                new FolderName(".DS_Store"),
                new FolderName(".Trashes"),
                new FolderName(".Spotlight-V100"),
                new FolderName(".fseventsd"),
                new FolderName(".MobileBackups"),
                new FolderName(".DocumentRevisions-V100"),
                new FolderName(".TemporaryItems"),
                new FolderName(".}}CP-POOL{{"),
                new FolderName(".afpDeleted"),          //File System Deleted Items
                new FolderName("Backups.backupdb"),     //TimeMachine
        
                new FileName(".DS_Store"),
                new FileName(".hedge-enabled"),
                new FileName(".file")
            };

        /// <summary>
        /// Only FolderName entries take part, so a path passes unless one of its segments equals a
        /// blacklisted folder name.
        /// </summary>
        internal static bool PassesBlackListFilter(this string item)
        {
            return PassesFilter(item, BlackList);
        }

        /// <summary>
        /// Rejects a file whose name matches a FileName entry, then applies the folder check to the
        /// whole path, so an allowed file inside a blacklisted folder is still rejected. Throws for
        /// a null or blank path.
        /// </summary>
        internal static bool PassesBlackListFilterForFiles(this string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentException("The provided file path is null or empty");
            }

            string fileName = Path.GetFileName(filePath);

            foreach (var iBlackList in BlackList)
            {
                if (iBlackList is FileName fileNameFilter)
                {
                    if (fileNameFilter.IsWildcard)
                    {
                        // Wildcards become an anchored regex: dots are escaped, * becomes .* and ?
                        // becomes ., so *.tmp turns into ^.*\.tmp$ and matches any name ending in
                        // .tmp, ignoring case.
                        string pattern = fileNameFilter.Value.Replace(".", @"\.")
                            .Replace("*", ".*")
                            .Replace("?", ".");
                        if (Regex.IsMatch(fileName, "^" + pattern + "$", RegexOptions.IgnoreCase))
                        {
                            return false;
                        }
                    }
                    else if (fileName.Equals(fileNameFilter.Value, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return false;
                    }
                }
            }

            return PassesFilter(filePath, BlackList);
        }

        /// <summary>
        /// Splits on backslash, dropping empty segments, and fails as soon as any segment equals a
        /// FolderName value. D:\Photos\$RECYCLE.BIN\a.jpg fails on its $RECYCLE.BIN segment;
        /// D:\Photos\a.jpg passes. Forward slashes are not treated as separators.
        /// </summary>
        internal static bool PassesFilter(this string item, IEnumerable<IBlackList> filters)
        {
            if (string.IsNullOrWhiteSpace(item))
            {
                throw new ArgumentException("The provided file is null or empty");
            }

            if (filters == null)
            {
                throw new ArgumentNullException("The provided filter list is null");
            }

            string[] paths = item.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            
            foreach (var iBlackList in filters)
            {
                if (iBlackList is FolderName folderName)
                {
                    foreach (var path in paths)
                    {
                        if (path.Equals(folderName.Value, StringComparison.InvariantCultureIgnoreCase))
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// A null or missing file, and any read or parse error, give null after a debug log, so
        /// this overload does not throw.
        /// </summary>
        public static TapeIndex? DeserializeFileIndexJson(FileInfo? jsonFileInfo)
        {
            if (jsonFileInfo == null || !jsonFileInfo.Exists)
            {
                Logger.Debug("Error deserializing JSON: file is null or does not exist.");
                return null;
            }
            
            try
            {
                return DeserializeFileIndexJson(File.ReadAllText(jsonFileInfo.FullName));
            }
            catch (Exception e)
            {
                Logger.Debug($"Error deserializing JSON {jsonFileInfo.FullName}: {e}");
                return null;
            }
        }
        
        public static TapeIndex? DeserializeFileIndexJson(string json)
        {
            // PreserveReferencesHandling.Objects lets $id and $ref entries restore shared objects,
            // and TypeNameHandling.Auto lets $type entries choose concrete types, resolved through
            // SimplifiedTypeBinder. Malformed JSON throws to the caller.
            return JsonConvert.DeserializeObject<TapeIndex>(json,
                new JsonSerializerSettings
                {
                    PreserveReferencesHandling = PreserveReferencesHandling.Objects,
                    TypeNameHandling = TypeNameHandling.Auto,
                    SerializationBinder = new SimplifiedTypeBinder()
                });
        }

        #endregion
    }
}
