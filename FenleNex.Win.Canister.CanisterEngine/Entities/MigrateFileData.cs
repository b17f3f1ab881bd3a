/*
 * Immutable record of one file to migrate, pairing its source and destination paths with its index
 * entry.
 */
using FenleNex.Win.Canister.Utilities.Indexing.Entities;
using FenleNex.Win.SharedDependencies.StorageBrowser.Indexing;

namespace FenleNex.Win.Canister.CanisterEngine.Entities
{
    public class MigrateFileData : ITransferItemData
    {
        public string SourcePath { get; }
        public string DestinationPath { get; }
        public IndexFile IndexFile { get; }
        public long FileSize { get; }
        public MigrateFileData(string sourcePath, string destinationPath, IndexFile indexFile)
        {
            SourcePath = sourcePath;
            DestinationPath = destinationPath;
            IndexFile = indexFile;
            // Size is read once, so FileSize keeps this value even if the entry's information
            // later changes; a null indexFile throws here.
            FileSize = indexFile.FileInformation.Size;
        }
    }
}
