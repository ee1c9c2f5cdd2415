// Stand-in for MAUI: SwipeItems, the items on one side of a SwipeView (they get its binding context).
using System.Collections;

namespace Microsoft.Maui.Controls;

public class SwipeItems : Element, IList<ISwipeItem>
{
    private readonly ObservableList<ISwipeItem> _items = new();

    public SwipeItems()
    {
        _items.Added += (item, index) =>
        {
            if (item is Element element)
            {
                InsertLogicalChild(index, element);
            }
        };
        _items.Removed += (item, _) =>
        {
            if (item is Element element)
            {
                RemoveLogicalChild(element);
            }
        };
    }

    public SwipeItems(IEnumerable<ISwipeItem> items)
        : this()
    {
        foreach (var item in items)
        {
            Add(item);
        }
    }

    /// <summary>
    /// In this stub Mode is a plain property, so bindings and styles can't target it. In MAUI, Mode
    /// is backed by a bindable property.
    /// </summary>
    public SwipeMode Mode { get; set; }

    public ISwipeItem this[int index]
    {
        get => _items[index];
        set => _items[index] = value;
    }

    public int Count => _items.Count;

    public bool IsReadOnly => false;

    public void Add(ISwipeItem item) => _items.Add(item);

    public void Insert(int index, ISwipeItem item) => _items.Insert(index, item);

    public bool Remove(ISwipeItem item) => _items.Remove(item);

    public void RemoveAt(int index) => _items.RemoveAt(index);

    public void Clear() => _items.Clear();

    public bool Contains(ISwipeItem item) => _items.Contains(item);

    public int IndexOf(ISwipeItem item) => _items.IndexOf(item);

    public void CopyTo(ISwipeItem[] array, int arrayIndex) => _items.CopyTo(array, arrayIndex);

    public IEnumerator<ISwipeItem> GetEnumerator() => _items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
