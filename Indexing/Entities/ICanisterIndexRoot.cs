using FenleNex.Win.Canister.Utilities.Indexing.Entities;
using FenleNex.Win.SharedDependencies.StorageBrowser.Entities;

namespace Indexing.Entities;

/// <summary>
/// The root of an index tree that a transfer reads or writes: a tape (TapeIndex) or the selected
/// items of a disk (DiskIndex).
/// </summary>
public interface ICanisterIndexRoot
{
    long Size { get; }

    int Items { get; set; }

    /// <summary>True when the root holds selected files or folders rather than a whole folder's contents.</summary>
    bool FileOrCollection { get; }

    SelectionState SelectionState { get; set; }

    string GetPath();

    IndexFile Find(string path);

    void DeselectAllChildren();

    IndexIterator GetIterator();
}
