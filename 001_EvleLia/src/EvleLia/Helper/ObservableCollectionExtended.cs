using System.Collections.ObjectModel;

namespace EvleLia.Helper;

/// <summary>
/// An observable collection that worker threads may change: each change is made on the UI
/// thread, where bound lists expect it.
/// </summary>
public class ObservableCollectionExtended<T> : ObservableCollection<T>
{
    #region Methods

    protected override void InsertItem(int index, T item) => OnMainThread(() => base.InsertItem(index, item));

    protected override void RemoveItem(int index) => OnMainThread(() => base.RemoveItem(index));

    protected override void ClearItems() => OnMainThread(base.ClearItems);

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
