/*
 * Immutable record of one folder to migrate: only a destination path and its index directory, with
 * no source path or size, unlike the file record.
 */
using FenleNex.Win.Canister.Utilities.Indexing.Entities;

namespace FenleNex.Win.Canister.CanisterEngine.Entities
{
    public class MigrateFolderData : ITransferItemData
    {
        public string DestinationPath { get; }
        public IndexDirectory IndexDirectory { get; }
        public MigrateFolderData(string destinationPath, IndexDirectory indexDirectory)
        {
            DestinationPath = destinationPath;
            IndexDirectory = indexDirectory;
        }
    }
}
