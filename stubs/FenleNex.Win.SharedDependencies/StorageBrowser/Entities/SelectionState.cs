// Stand-in for the maker's shared library: the check state of an item in the storage browser.
namespace FenleNex.Win.SharedDependencies.StorageBrowser.Entities;

public enum SelectionState
{
    Unchecked,
    Checked,
    Indeterminate,
    NOT_SELECTED = Unchecked,
    Partial = Indeterminate,
}
