// Stand-in for Syncfusion.Maui.ListView: SfListView, one realized item view per item of ItemsSource (from ItemTemplate),
// with taps, single or multiple selection and drag-and-drop reordering. The host taps with SimulateTap and drags with
// SimulateDrag, as a finger would.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using ThirdParty.Common;

namespace Syncfusion.Maui.ListView;

public class SfListView : View
{
    public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfListView), null,
        propertyChanged: (b, o, n) => ((SfListView)b)._items.SetSource((IEnumerable)n));

    public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(SfListView), null,
        propertyChanged: (b, o, n) => ((SfListView)b)._items.Rebuild());

    public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfListView), null, BindingMode.TwoWay,
        propertyChanged: (b, o, n) => ((SfListView)b).OnSelectedItemChanged(n));

    public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(ListViewSelectionMode), typeof(SfListView),
        ListViewSelectionMode.Single);

    /// <summary>
    /// AutoFitMode is only stored in this stub. No item view is measured or resized by it, whereas
    /// the Syncfusion list view sizes its rows to their content when it is set.
    /// </summary>
    public static readonly BindableProperty AutoFitModeProperty = BindableProperty.Create(nameof(AutoFitMode), typeof(AutoFitMode), typeof(SfListView), AutoFitMode.None);

    public static readonly BindableProperty DragStartModeProperty = BindableProperty.Create(nameof(DragStartMode), typeof(DragStartMode), typeof(SfListView), DragStartMode.None);

    private readonly TemplatedItems _items;

    public SfListView()
    {
        _items = new TemplatedItems(this, () => ItemTemplate);
        DataSource = new DataSource.DataSource(() => _items.Items);
    }

    public event EventHandler<ItemTappedEventArgs> ItemTapped;

    public event EventHandler<ItemDraggingEventArgs> ItemDragging;

    public IEnumerable ItemsSource
    {
        get => (IEnumerable)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    public DataTemplate ItemTemplate
    {
        get => (DataTemplate)GetValue(ItemTemplateProperty);
        set => SetValue(ItemTemplateProperty, value);
    }

    public object SelectedItem
    {
        get => GetValue(SelectedItemProperty);
        set => SetValue(SelectedItemProperty, value);
    }

    public ListViewSelectionMode SelectionMode
    {
        get => (ListViewSelectionMode)GetValue(SelectionModeProperty);
        set => SetValue(SelectionModeProperty, value);
    }

    public AutoFitMode AutoFitMode
    {
        get => (AutoFitMode)GetValue(AutoFitModeProperty);
        set => SetValue(AutoFitModeProperty, value);
    }

    public DragStartMode DragStartMode
    {
        get => (DragStartMode)GetValue(DragStartModeProperty);
        set => SetValue(DragStartModeProperty, value);
    }

    public ObservableCollection<object> SelectedItems { get; } = new();

    public DataSource.DataSource DataSource { get; }

    public DragDropController DragDropController { get; } = new();

    public void RefreshItem(int startIndex = -1, int endIndex = -1)
    {
        _items.Refresh(startIndex, endIndex);
    }

    public override IReadOnlyList<IVisualTreeElement> GetVisualChildren()
    {
        return _items.Elements.Select(TemplatedItems.ViewOf).Where(v => v != null).Cast<IVisualTreeElement>().ToList();
    }

    public void SimulateTap(int index)
    {
        CheckIndex(index, nameof(index));
        if (!IsEnabled)
        {
            return;
        }
        var item = _items.Items[index];
        ItemTapped?.Invoke(this, new ItemTappedEventArgs(item));
        switch (SelectionMode)
        {
            case ListViewSelectionMode.Single:
                SelectedItem = item;
                break;
            case ListViewSelectionMode.Multiple when SelectedItems.Contains(item):
                SelectedItems.Remove(item);
                SelectedItem = SelectedItems.LastOrDefault();
                break;
            case ListViewSelectionMode.Multiple:
                SelectedItems.Add(item);
                SelectedItem = item;
                break;
        }
    }

    public bool SimulateDrag(int oldIndex, int newIndex)
    {
        CheckIndex(oldIndex, nameof(oldIndex));
        CheckIndex(newIndex, nameof(newIndex));
        if (DragStartMode == DragStartMode.None)
        {
            throw new InvalidOperationException("Items of this list cannot be dragged (DragStartMode is None).");
        }
        if (DragStartMode == DragStartMode.OnDragIndicator && !HasDragIndicator(_items.Elements[oldIndex]))
        {
            throw new InvalidOperationException($"Item {oldIndex} has no DragIndicatorView to drag it by.");
        }

        var item = _items.Items[oldIndex];
        var start = new ItemDraggingEventArgs(DragAction.Start, item, oldIndex, oldIndex);
        ItemDragging?.Invoke(this, start);
        if (start.Cancel)
        {
            return false;
        }
        var drop = new ItemDraggingEventArgs(DragAction.Drop, item, oldIndex, newIndex);
        ItemDragging?.Invoke(this, drop);
        if (drop.Cancel)
        {
            return false;
        }
        if (oldIndex == newIndex)
        {
            return true;
        }

        if (DragDropController.UpdateSource && _items.Source is IList list && !list.IsReadOnly && !list.IsFixedSize)
        {
            list.RemoveAt(list.IndexOf(item));
            list.Insert(Math.Min(newIndex, list.Count), item);
            if (list is not INotifyCollectionChanged)
            {
                _items.Rebuild();
            }
        }
        else
        {
            _items.Move(oldIndex, newIndex);
        }
        return true;
    }

    private static bool HasDragIndicator(Element element)
    {
        return element is DragIndicatorView || element.LogicalChildren.Any(HasDragIndicator);
    }

    private void CheckIndex(int index, string name)
    {
        if (index < 0 || index >= _items.Items.Count)
        {
            throw new ArgumentOutOfRangeException(name, index, $"The list has {_items.Items.Count} items.");
        }
    }

    private void OnSelectedItemChanged(object item)
    {
        if (item == null)
        {
            SelectedItems.Clear();
        }
        else if (!SelectedItems.Contains(item))
        {
            if (SelectionMode != ListViewSelectionMode.Multiple)
            {
                SelectedItems.Clear();
            }
            SelectedItems.Add(item);
        }
    }
}
