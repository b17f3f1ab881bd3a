// Stand-in for the maker's shared library: base of a file in a storage browser index tree. A file
// takes its parent's selection state, unless the parent is only partly selected.
using FenleNex.Win.SharedDependencies.StorageBrowser.Entities;
using FenleNex.Win.SharedDependencies.StorageBrowser.FileSystemInfo;

namespace FenleNex.Win.SharedDependencies.StorageBrowser.Indexing;

public abstract class IndexFileBase
{
    protected SelectionState _selectionState;

    protected IndexFileBase()
    {
    }

    protected IndexFileBase(string file, IIndexDirectory parent)
    {
        Parent = parent;
        if (parent != null) _selectionState = parent.SelectionState;
    }

    public string Name { get; set; }

    public IIndexDirectory Parent { get; set; }

    public virtual IFileInformation FileInformation { get; set; }

    public SelectionState SelectionState
    {
        get => _selectionState;
        set => _selectionState = value;
    }

    public void ParentSelectionChanged(SelectionState parentSelectionState)
    {
        if (parentSelectionState != SelectionState.Indeterminate) _selectionState = parentSelectionState;
    }
}
