// Stand-in for MAUI: ListView, one cell per item of ItemsSource (from ItemTemplate or a selector), selection, taps and pull-to-refresh.
using System.Collections;
using System.Windows.Input;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls;

/// <summary>
/// Builds one cell per item through an ItemsRealizer whenever ItemsSource or ItemTemplate changes.
/// Taps arrive only through NotifyRowTapped, which selects the item and then raises ItemTapped.
/// Refreshing runs through BeginRefresh and EndRefresh. Unlike MAUI's ListView, this stub has no
/// grouping, header or footer.
/// </summary>
public class ListView : View
{
    public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ListView), null,
        propertyChanged: (b, o, n) => ((ListView)b)._realizer.SetSource((IEnumerable)n));

    public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ListView), null,
        propertyChanged: (b, o, n) => ((ListView)b)._realizer.Rebuild());

    public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ListView), null, BindingMode.OneWayToSource,
        propertyChanged: (b, o, n) => ((ListView)b).OnSelectedItemChanged(n));

    public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(ListViewSelectionMode), typeof(ListView), ListViewSelectionMode.Single);

    public static readonly BindableProperty HasUnevenRowsProperty = BindableProperty.Create(nameof(HasUnevenRows), typeof(bool), typeof(ListView), false);

    public static readonly BindableProperty RowHeightProperty = BindableProperty.Create(nameof(RowHeight), typeof(int), typeof(ListView), -1);

    public static readonly BindableProperty SeparatorVisibilityProperty = BindableProperty.Create(nameof(SeparatorVisibility), typeof(SeparatorVisibility), typeof(ListView), SeparatorVisibility.Default);
    public static readonly BindableProperty IsPullToRefreshEnabledProperty = BindableProperty.Create(nameof(IsPullToRefreshEnabled), typeof(bool), typeof(ListView), false);

    public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(ListView), false, BindingMode.TwoWay);

    public static readonly BindableProperty RefreshCommandProperty = BindableProperty.Create(nameof(RefreshCommand), typeof(ICommand), typeof(ListView), null);

    public static readonly BindableProperty VerticalScrollBarVisibilityProperty = BindableProperty.Create(nameof(VerticalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ListView), ScrollBarVisibility.Default);

    public static readonly BindableProperty HorizontalScrollBarVisibilityProperty = BindableProperty.Create(nameof(HorizontalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ListView), ScrollBarVisibility.Default);

    private readonly ItemsRealizer<Cell> _realizer;

    public ListView()
        : this(ListViewCachingStrategy.RetainElement)
    {
    }

    public ListView(ListViewCachingStrategy cachingStrategy)
    {
        // The caching strategy is only stored, and cells are built the same way for every
        // strategy, unlike MAUI, which reuses cells under RecycleElement.
        CachingStrategy = cachingStrategy;
        _realizer = new ItemsRealizer<Cell>(this, CreateCell);
    }

    public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;

    public event EventHandler<ItemTappedEventArgs> ItemTapped;

    public event EventHandler Refreshing;

    public ListViewCachingStrategy CachingStrategy { get; set; }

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

    public bool HasUnevenRows
    {
        get => (bool)GetValue(HasUnevenRowsProperty);
        set => SetValue(HasUnevenRowsProperty, value);
    }

    public int RowHeight
    {
        get => (int)GetValue(RowHeightProperty);
        set => SetValue(RowHeightProperty, value);
    }

    public SeparatorVisibility SeparatorVisibility
    {
        get => (SeparatorVisibility)GetValue(SeparatorVisibilityProperty);
        set => SetValue(SeparatorVisibilityProperty, value);
    }

    public bool IsPullToRefreshEnabled
    {
        get => (bool)GetValue(IsPullToRefreshEnabledProperty);
        set => SetValue(IsPullToRefreshEnabledProperty, value);
    }

    public bool IsRefreshing
    {
        get => (bool)GetValue(IsRefreshingProperty);
        set => SetValue(IsRefreshingProperty, value);
    }

    public ICommand RefreshCommand
    {
        get => (ICommand)GetValue(RefreshCommandProperty);
        set => SetValue(RefreshCommandProperty, value);
    }

    public ScrollBarVisibility VerticalScrollBarVisibility
    {
        get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty);
        set => SetValue(VerticalScrollBarVisibilityProperty, value);
    }

    public ScrollBarVisibility HorizontalScrollBarVisibility
    {
        get => (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty);
        set => SetValue(HorizontalScrollBarVisibilityProperty, value);
    }

    public IReadOnlyList<Cell> TemplatedItems => _realizer.Realized;

    public override IReadOnlyList<IVisualTreeElement> GetVisualChildren()
    {
        return _realizer.Realized.Select(c => c is ViewCell { View: { } view } ? (IVisualTreeElement)view : c).ToList();
    }

    public void BeginRefresh()
    {
        if (IsRefreshing)
        {
            return;
        }
        IsRefreshing = true;
        Refreshing?.Invoke(this, EventArgs.Empty);
        if (RefreshCommand is { } command && command.CanExecute(null))
        {
            command.Execute(null);
        }
    }

    public void EndRefresh()
    {
        IsRefreshing = false;
    }

    public void NotifyRowTapped(int index)
    {
        if (index < 0 || index >= _realizer.Items.Count)
        {
            throw new ArgumentOutOfRangeException(nameof(index));
        }
        var item = _realizer.Items[index];
        var cell = _realizer.Realized[index];
        if (!IsEnabled || !cell.IsEnabled)
        {
            return;
        }
        if (SelectionMode != ListViewSelectionMode.None)
        {
            if (Equals(SelectedItem, item))
            {
                ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(item, index));
            }
            else
            {
                SelectedItem = item;
            }
        }
        cell.SendTapped();
        ItemTapped?.Invoke(this, new ItemTappedEventArgs(null, item, index));
    }

    private void OnSelectedItemChanged(object item)
    {
        var index = item == null ? -1 : _realizer.Items.ToList().IndexOf(item);
        ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(item, index));
    }

    private Cell CreateCell(object item)
    {
        var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
        // With no template this stub puts a Label inside a ViewCell, unlike MAUI, which creates a
        // TextCell showing the item's ToString text.
        var content = template?.CreateContent() ?? new ViewCell { View = new Label { Text = item?.ToString() } };
        var cell = content switch
        {
            Cell c => c,
            View view => new ViewCell { View = view },
            _ => throw new InvalidOperationException("A ListView item template must create a Cell."),
        };
        cell.BindingContext = item;
        return cell;
    }
}

public enum ListViewSelectionMode
{
    None,
    Single,
}
