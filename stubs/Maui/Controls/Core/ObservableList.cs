// Stand-in for MAUI: the list behind child collections (layout children, gestures, behaviors, triggers, toolbar items), reporting each change to its owner.
using System.Collections;
using System.Collections.Specialized;

namespace Microsoft.Maui.Controls;

internal class ObservableList<T> : IList<T>, IReadOnlyList<T>, INotifyCollectionChanged
{
    private readonly List<T> _items = new();

    public event Action<T, int> Added;

    public event Action<T, int> Removed;

    public event Action Changed;

    public event NotifyCollectionChangedEventHandler CollectionChanged;

    public T this[int index]
    {
        get => _items[index];
        set
        {
            var old = _items[index];
            _items[index] = value;
            Removed?.Invoke(old, index);
            Added?.Invoke(value, index);
            Changed?.Invoke();
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, value, old, index));
        }
    }

    public int Count => _items.Count;

    public bool IsReadOnly => false;

    public void Add(T item) => Insert(_items.Count, item);

    public void Insert(int index, T item)
    {
        _items.Insert(index, item);
        Added?.Invoke(item, index);
        Changed?.Invoke();
        CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
    }

    public bool Remove(T item)
    {
        var index = _items.IndexOf(item);
        if (index < 0)
        {
            return false;
        }
        RemoveAt(index);
        return true;
    }

    public void RemoveAt(int index)
    {
        var item = _items[index];
        _items.RemoveAt(index);
        Removed?.Invoke(item, index);
        Changed?.Invoke();
        CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
    }

    public void Clear()
    {
        var items = _items.ToArray();
        _items.Clear();
        for (var i = items.Length - 1; i >= 0; i--)
        {
            Removed?.Invoke(items[i], i);
        }
        Changed?.Invoke();
        CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }

    public bool Contains(T item) => _items.Contains(item);

    public int IndexOf(T item) => _items.IndexOf(item);

    public void CopyTo(T[] array, int arrayIndex) => _items.CopyTo(array, arrayIndex);

    public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
