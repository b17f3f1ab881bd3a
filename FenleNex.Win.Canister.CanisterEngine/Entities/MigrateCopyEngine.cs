using FenleNex.Win.Canister.Utilities.Indexing.Entities;
using FenleNex.Win.SharedDependencies.StorageBrowser.Indexing;
using Indexing.Entities;

namespace FenleNex.Win.Canister.CanisterEngine.Entities;

/// <summary>
/// Migrates a tape to another tape: the folder tree of the source tape is laid out on the destination,
/// each folder before the files in it, and the files are copied and verified as a <see cref="CopyEngine"/> does.
/// </summary>
public class MigrateCopyEngine : CopyEngine
{
    public MigrateCopyEngine(ICanisterIndexRoot indexRoot, Transfer transfer, string transferLoggingIdentifier,
        CancellationTokenSource cancellationTokenSource)
        : base(indexRoot, transfer, transferLoggingIdentifier, cancellationTokenSource)
    {
    }

    protected override void CopyFiles(CancellationToken token)
    {
        foreach (var item in GetTransferItems())
        {
            token.ThrowIfCancellationRequested();
            switch (item)
            {
                case MigrateFolderData folder:
                    Directory.CreateDirectory(folder.DestinationPath);
                    break;
                case MigrateFileData file:
                    HandleFile(file.IndexFile, file.SourcePath, file.DestinationPath, token);
                    break;
            }
        }
    }

    /// <summary>The folders and files to migrate, in tape order, up to and including the spanning point.</summary>
    private IEnumerable<ITransferItemData> GetTransferItems()
    {
        IIndexDirectory folder = null;
        foreach (var file in FilesToTransfer())
        {
            var destinationPath = GetDestinationPath(file);
            if (!ReferenceEquals(file.Parent, folder))
            {
                folder = file.Parent;
                yield return new MigrateFolderData(Path.GetDirectoryName(destinationPath), (IndexDirectory)folder);
            }

            yield return new MigrateFileData(GetSourcePath(file), destinationPath, file);
        }
    }
}
