// Stand-in for the maker's shared library: base of a folder in a storage browser index tree. Its
// files and folders are filled by LoadContents; a selection state set on it is passed down to
// the children already loaded (a partly selected folder leaves its children as they are).
using System.ComponentModel;
using System.Runtime.CompilerServices;
using FenleNex.Win.SharedDependencies.StorageBrowser.Entities;
using FenleNex.Win.SharedDependencies.StorageBrowser.FileSystemInfo;

namespace FenleNex.Win.SharedDependencies.StorageBrowser.Indexing;

public abstract class IndexDirectoryBase : IIndexDirectory, INotifyPropertyChanged
{
    protected SelectionState _selectionState;
    protected List<IIndexFile> _files;
    protected List<IIndexDirectory> _directories;

    public event PropertyChangedEventHandler PropertyChanged;

    protected IndexDirectoryBase()
    {
    }

    protected IndexDirectoryBase(string directory, IIndexDirectory parent)
    {
        Parent = parent;
        if (parent != null) _selectionState = parent.SelectionState;
    }

    public string Name { get; set; }

    public virtual string FullPath { get; set; }

    public virtual string RelativePath { get; set; }

    public IIndexDirectory Parent { get; set; }

    public virtual IDirectoryInformation DirectoryInformation { get; set; }

    /// <summary>True once LoadContents has filled Files and Directories.</summary>
    public bool ContentLoaded { get; set; }

    public List<IIndexFile> Files
    {
        get => _files ??= new List<IIndexFile>();
        set => _files = value;
    }

    public List<IIndexDirectory> Directories
    {
        get => _directories ??= new List<IIndexDirectory>();
        set => _directories = value;
    }

    public SelectionState SelectionState
    {
        get => _selectionState;
        set
        {
            _selectionState = value;
            if (value != SelectionState.Indeterminate)
            {
                _files?.ForEach(file => file.ParentSelectionChanged(value));
                _directories?.ForEach(directory => directory.ParentSelectionChanged(value));
            }
            OnPropertyChanged();
        }
    }

    public void ParentSelectionChanged(SelectionState parentSelectionState)
    {
        if (parentSelectionState != SelectionState.Indeterminate) SelectionState = parentSelectionState;
    }

    public void DeselectAllChildren()
    {
        _files?.ForEach(file => file.ParentSelectionChanged(SelectionState.Unchecked));
        _directories?.ForEach(directory => directory.ParentSelectionChanged(SelectionState.Unchecked));
    }

    public virtual Task LoadContents() => Task.CompletedTask;

    string IIndexItem.GetPath() => Parent?.GetPath() != null ? $"{Parent.GetPath()}\\{Name}" : Name;

    protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
