// Stand-in for MAUI: what an items control does with its ItemsSource: one realized element per item (template content with
// the item as binding context), kept in step with INotifyCollectionChanged.
using System.Collections;
using System.Collections.Specialized;

namespace Microsoft.Maui.Controls;

internal sealed class ItemsRealizer<T>
    where T : Element
{
    private readonly Element _owner;
    private readonly Func<object, T> _create;
    private readonly List<T> _realized = new();
    private readonly List<object> _items = new();
    private IEnumerable _source;

    public ItemsRealizer(Element owner, Func<object, T> create)
    {
        _owner = owner;
        _create = create;
    }

    public event Action Changed;

    public IReadOnlyList<T> Realized => _realized;

    public IReadOnlyList<object> Items => _items;

    public void SetSource(IEnumerable source)
    {
        if (_source is INotifyCollectionChanged oldNotifier)
        {
            oldNotifier.CollectionChanged -= OnCollectionChanged;
        }
        _source = source;
        if (_source is INotifyCollectionChanged newNotifier)
        {
            newNotifier.CollectionChanged += OnCollectionChanged;
        }
        Rebuild();
    }

    public void Rebuild()
    {
        foreach (var element in _realized)
        {
            _owner.RemoveLogicalChild(element);
        }
        _realized.Clear();
        _items.Clear();
        if (_source != null)
        {
            foreach (var item in _source)
            {
                InsertAt(_items.Count, item);
            }
        }
        Changed?.Invoke();
    }

    private void InsertAt(int index, object item)
    {
        var element = _create(item);
        _items.Insert(index, item);
        _realized.Insert(index, element);
        _owner.AddLogicalChild(element);
    }

    private void RemoveAt(int index)
    {
        var element = _realized[index];
        _items.RemoveAt(index);
        _realized.RemoveAt(index);
        _owner.RemoveLogicalChild(element);
    }

    private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        if (Microsoft.Maui.ApplicationModel.HeadlessMainThread.IsAttached && !Microsoft.Maui.ApplicationModel.HeadlessMainThread.IsMainThread)
        {
            Microsoft.Maui.ApplicationModel.HeadlessMainThread.Post(Rebuild);
            return;
        }
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add when e.NewStartingIndex >= 0 && e.NewStartingIndex <= _items.Count:
                for (var i = 0; i < e.NewItems.Count; i++)
                {
                    InsertAt(e.NewStartingIndex + i, e.NewItems[i]);
                }
                Changed?.Invoke();
                break;
            case NotifyCollectionChangedAction.Remove when e.OldStartingIndex >= 0 && e.OldStartingIndex + e.OldItems.Count <= _items.Count:
                for (var i = e.OldItems.Count - 1; i >= 0; i--)
                {
                    RemoveAt(e.OldStartingIndex + i);
                }
                Changed?.Invoke();
                break;
            default:
                Rebuild();
                break;
        }
    }
}
