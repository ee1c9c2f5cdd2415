// Stand-in for MAUI: Layout, a view holding child views in order (nothing is measured or arranged).
using System.Collections;

namespace Microsoft.Maui.Controls;

[ContentProperty(nameof(Children))]
public abstract class Layout : View, IList<IView>
{
    public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Layout), default(Thickness));

    public static readonly BindableProperty IsClippedToBoundsProperty = BindableProperty.Create(nameof(IsClippedToBounds), typeof(bool), typeof(Layout), false);
    private readonly ObservableList<IView> _children = new();

    protected Layout()
    {
        _children.Added += (child, index) =>
        {
            if (child is Element element)
            {
                InsertLogicalChild(index, element);
            }
        };
        _children.Removed += (child, _) =>
        {
            if (child is Element element)
            {
                RemoveLogicalChild(element);
            }
        };
    }

    public Thickness Padding
    {
        get => (Thickness)GetValue(PaddingProperty);
        set => SetValue(PaddingProperty, value);
    }

    public bool IsClippedToBounds
    {
        get => (bool)GetValue(IsClippedToBoundsProperty);
        set => SetValue(IsClippedToBoundsProperty, value);
    }

    public IList<IView> Children => _children;

    public int Count => _children.Count;

    public bool IsReadOnly => false;

    public IView this[int index]
    {
        get => _children[index];
        set => _children[index] = value;
    }

    public override IReadOnlyList<IVisualTreeElement> GetVisualChildren() => _children.OfType<IVisualTreeElement>().ToList();

    public void Add(IView child) => _children.Add(child);

    public void Insert(int index, IView child) => _children.Insert(index, child);

    public bool Remove(IView child) => _children.Remove(child);

    public void RemoveAt(int index) => _children.RemoveAt(index);

    public void Clear() => _children.Clear();

    public bool Contains(IView child) => _children.Contains(child);

    public int IndexOf(IView child) => _children.IndexOf(child);

    public void CopyTo(IView[] array, int arrayIndex) => _children.CopyTo(array, arrayIndex);

    public IEnumerator<IView> GetEnumerator() => _children.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
