// Stand-in for MAUI: the list behind a Grid's row and column definitions (they get the grid's binding context).
using System.Collections;

namespace Microsoft.Maui.Controls;

internal interface IDefinitionCollection
{
    Grid Owner { get; set; }
}

public class DefinitionCollection<T> : IList<T>, IDefinitionCollection
    where T : BindableObject
{
    private readonly List<T> _items = new();

    internal DefinitionCollection()
    {
    }

    internal DefinitionCollection(IEnumerable<T> items)
    {
        _items.AddRange(items);
    }

    Grid IDefinitionCollection.Owner { get; set; }

    public T this[int index]
    {
        get => _items[index];
        set
        {
            _items[index] = value;
            Adopt(value);
        }
    }

    public int Count => _items.Count;

    public bool IsReadOnly => false;

    public void Add(T item)
    {
        _items.Add(item);
        Adopt(item);
    }

    public void Insert(int index, T item)
    {
        _items.Insert(index, item);
        Adopt(item);
    }

    public bool Remove(T item) => _items.Remove(item);

    public void RemoveAt(int index) => _items.RemoveAt(index);

    public void Clear() => _items.Clear();

    public bool Contains(T item) => _items.Contains(item);

    public int IndexOf(T item) => _items.IndexOf(item);

    public void CopyTo(T[] array, int arrayIndex) => _items.CopyTo(array, arrayIndex);

    public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    private void Adopt(T item)
    {
        if (((IDefinitionCollection)this).Owner is { } grid)
        {
            BindableObject.SetInheritedBindingContext(item, grid.BindingContext);
        }
    }
}
