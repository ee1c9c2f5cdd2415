// Stand-in for MAUI: ItemsView, one realized view per item of ItemsSource (from ItemTemplate or a selector).
using System.Collections;
using System.Windows.Input;

namespace Microsoft.Maui.Controls;

public abstract class ItemsView : View
{
    public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsView), null,
        propertyChanged: (b, o, n) => ((ItemsView)b)._realizer.SetSource((IEnumerable)n));

    public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsView), null,
        propertyChanged: (b, o, n) => ((ItemsView)b)._realizer.Rebuild());
    public static readonly BindableProperty RemainingItemsThresholdProperty = BindableProperty.Create(nameof(RemainingItemsThreshold), typeof(int), typeof(ItemsView), -1);
    public static readonly BindableProperty VerticalScrollBarVisibilityProperty = BindableProperty.Create(nameof(VerticalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ItemsView), ScrollBarVisibility.Default);

    public static readonly BindableProperty HorizontalScrollBarVisibilityProperty = BindableProperty.Create(nameof(HorizontalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ItemsView), ScrollBarVisibility.Default);

    private readonly ItemsRealizer<View> _realizer;

    protected ItemsView()
    {
        _realizer = new ItemsRealizer<View>(this, CreateItemView);
    }

    public event EventHandler RemainingItemsThresholdReached;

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

    public int RemainingItemsThreshold
    {
        get => (int)GetValue(RemainingItemsThresholdProperty);
        set => SetValue(RemainingItemsThresholdProperty, value);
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

    public override IReadOnlyList<IVisualTreeElement> GetVisualChildren() => _realizer.Realized.Cast<IVisualTreeElement>().ToList();

    /// <summary>
    /// Only raises the event; MAUI's own method also runs RemainingItemsThresholdReachedCommand,
    /// which this stub does not have.
    /// </summary>
    public void SendRemainingItemsThresholdReached()
    {
        RemainingItemsThresholdReached?.Invoke(this, EventArgs.Empty);
    }

    private View CreateItemView(object item)
    {
        var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
        var content = template?.CreateContent() ?? new Label { Text = item?.ToString() };
        var view = content switch
        {
            View v => v,
            ViewCell cell => cell.View,
            _ => throw new InvalidOperationException("An ItemsView item template must create a View."),
        };
        view.BindingContext = item;
        return view;
    }
}
