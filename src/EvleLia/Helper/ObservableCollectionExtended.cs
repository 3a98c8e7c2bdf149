using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace EvleLia.Helper;

/// <summary>
/// An observable collection that worker threads may change and read: each change is made on the
/// UI thread, where bound lists expect it, and another thread reads the items as they stood after
/// the last change, so a change made meanwhile cannot break its enumeration.
/// </summary>
public class ObservableCollectionExtended<T> : ObservableCollection<T>, IEnumerable<T>
{
    #region Fields

    private T[] _lastItems = [];

    #endregion

    #region Methods

    protected override void InsertItem(int index, T item) => OnMainThread(() => base.InsertItem(index, item));

    protected override void RemoveItem(int index) => OnMainThread(() => base.RemoveItem(index));

    protected override void ClearItems() => OnMainThread(base.ClearItems);

    protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
    {
        _lastItems = [.. Items];
        base.OnCollectionChanged(e);
    }

    IEnumerator<T> IEnumerable<T>.GetEnumerator() => Application.Current?.Dispatcher is { IsDispatchRequired: true }
        ? ((IEnumerable<T>)_lastItems).GetEnumerator()
        : Items.GetEnumerator();

    private static void OnMainThread(Action change)
    {
        var dispatcher = Application.Current?.Dispatcher;
        if (dispatcher == null || !dispatcher.IsDispatchRequired)
        {
            change();
        }
        else
        {
            dispatcher.DispatchAsync(change).GetAwaiter().GetResult();
        }
    }

    #endregion
}
