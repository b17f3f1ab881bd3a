// Stand-in for the maker's shared library: an item (file or folder) of a storage browser index tree.
using FenleNex.Win.SharedDependencies.StorageBrowser.Entities;
using FenleNex.Win.SharedDependencies.StorageBrowser.FileSystemInfo;

namespace FenleNex.Win.SharedDependencies.StorageBrowser.Indexing;

public interface IIndexItem
{
    string Name { get; set; }
    string FullPath { get; set; }
    string RelativePath { get; set; }
    SelectionState SelectionState { get; set; }
    string GetPath();
    void ParentSelectionChanged(SelectionState parentSelectionState);
}

public interface IIndexFile : IIndexItem
{
    IFileInformation FileInformation { get; set; }
}

public interface IIndexDirectory : IIndexItem
{
}
