using FenleNex.Win.Canister.Utilities.Indexing.Entities;

namespace Indexing.Entities;

/// <summary>
/// Walks the files of an index tree depth first, loading each folder's contents when it is first
/// reached (from its content.json, or else from the disk). Every file is yielded, also those that
/// already carry an operation result.
/// </summary>
public class IndexIterator
{
    private readonly IndexDirectory _root;

    public IndexIterator(IndexDirectory root)
    {
        _root = root;
    }

    public IEnumerable<IndexFile> TraverseFiles()
    {
        return Traverse(_root);
    }

    public IEnumerable<IndexFile> TraverseFilesFilter(Func<IndexFile, bool> filter)
    {
        return Traverse(_root).Where(filter);
    }

    private static IEnumerable<IndexFile> Traverse(IndexDirectory directory)
    {
        Load(directory);

        foreach (IndexFile file in directory.Files.ToList())
            yield return file;

        foreach (IndexDirectory subDirectory in directory.Directories.ToList())
        foreach (var file in Traverse(subDirectory))
            yield return file;
    }

    /// <summary>Loads a folder's contents unless they are loaded already.</summary>
    internal static void Load(IndexDirectory directory)
    {
        if (directory.ContentLoaded) return;
        directory.LoadContents().GetAwaiter().GetResult();
        directory.ContentLoaded = true;
    }
}
