// Stand-in for the maker's shared library: an ObservableCollection that any thread may change.
// A change made away from the synchronization context (the UI thread) that created the collection
// is handed to that context, so the change events come where the UI listens; changes and
// enumeration take a lock, and enumeration walks a copy.
using System.Collections;
using System.Collections.ObjectModel;

namespace FenleNex.Win.SharedDependencies.Utilities.ExtendedClasses;

public class AsyncObservableCollection<T> : ObservableCollection<T>, IEnumerable<T>
{
    private readonly object _lock = new();
    private readonly SynchronizationContext? _context = SynchronizationContext.Current;

    public void RemoveWhere(Func<T, bool> predicate) => OnContext(() =>
    {
        for (var index = Count - 1; index >= 0; index--)
        {
            if (predicate(this[index])) RemoveAt(index);
        }
    });

    public new IEnumerator<T> GetEnumerator()
    {
        lock (_lock) return new List<T>(Items).GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    protected override void InsertItem(int index, T item) => OnContext(() => base.InsertItem(index, item));

    protected override void RemoveItem(int index) => OnContext(() => base.RemoveItem(index));

    protected override void SetItem(int index, T item) => OnContext(() => base.SetItem(index, item));

    protected override void MoveItem(int oldIndex, int newIndex) => OnContext(() => base.MoveItem(oldIndex, newIndex));

    protected override void ClearItems() => OnContext(() => base.ClearItems());

    private void OnContext(Action change)
    {
        if (_context != null && SynchronizationContext.Current != _context)
        {
            _context.Send(_ => Change(change), null);
        }
        else
        {
            Change(change);
        }
    }

    private void Change(Action change)
    {
        lock (_lock) change();
    }
}
