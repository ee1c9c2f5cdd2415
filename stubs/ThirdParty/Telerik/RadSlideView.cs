// Stand-in for Telerik.Maui.Controls: RadSlideView, one realized view per item of ItemsSource (from ItemTemplate), of which
// the one at CurrentIndex is shown (its visual child), with an indicator styled by IndicatorStyle. The host moves between
// slides by setting CurrentIndex or with MoveNext / MovePrevious (which wrap around when HasLooping).
using System.Collections;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using ThirdParty.Common;

namespace Telerik.Maui.Controls;

public class RadSlideView : View
{
    public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(RadSlideView), null,
        propertyChanged: (b, o, n) => ((RadSlideView)b)._items.SetSource((IEnumerable)n));

    public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(RadSlideView), null,
        propertyChanged: (b, o, n) => ((RadSlideView)b)._items.Rebuild());

    public static readonly BindableProperty CurrentIndexProperty = BindableProperty.Create(nameof(CurrentIndex), typeof(int), typeof(RadSlideView), 0, BindingMode.TwoWay,
        coerceValue: (b, v) => ((RadSlideView)b).Clamp((int)v));

    public static readonly BindableProperty IndicatorStyleProperty = BindableProperty.Create(nameof(IndicatorStyle), typeof(Style), typeof(RadSlideView), null,
        propertyChanged: (b, o, n) => ((RadSlideView)b)._indicator.Style = (Style)n);

    public static readonly BindableProperty HasLoopingProperty = BindableProperty.Create(nameof(HasLooping), typeof(bool), typeof(RadSlideView), false);

    /// <summary>
    /// NavigationButtonsVisibility is only stored in this stub, which draws no navigation buttons.
    /// Telerik's slide view shows or hides its previous and next buttons by this value.
    /// </summary>
    public static readonly BindableProperty NavigationButtonsVisibilityProperty = BindableProperty.Create(nameof(NavigationButtonsVisibility),
        typeof(NavigationButtonsVisibility), typeof(RadSlideView), NavigationButtonsVisibility.Auto);

    private readonly TemplatedItems _items;
    private readonly SlideViewIndicator _indicator = new();

    public RadSlideView()
    {
        _items = new TemplatedItems(this, () => ItemTemplate);
        _items.Changed += () => CurrentIndex = CurrentIndex;
        AddLogicalChild(_indicator);
    }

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

    public int CurrentIndex
    {
        get => (int)GetValue(CurrentIndexProperty);
        set => SetValue(CurrentIndexProperty, value);
    }

    public Style IndicatorStyle
    {
        get => (Style)GetValue(IndicatorStyleProperty);
        set => SetValue(IndicatorStyleProperty, value);
    }

    public bool HasLooping
    {
        get => (bool)GetValue(HasLoopingProperty);
        set => SetValue(HasLoopingProperty, value);
    }

    public NavigationButtonsVisibility NavigationButtonsVisibility
    {
        get => (NavigationButtonsVisibility)GetValue(NavigationButtonsVisibilityProperty);
        set => SetValue(NavigationButtonsVisibilityProperty, value);
    }

    public SlideViewIndicator Indicator => _indicator;

    public IReadOnlyList<object> Items => _items.Items;

    public override IReadOnlyList<IVisualTreeElement> GetVisualChildren()
    {
        var index = CurrentIndex;
        var current = index < _items.Elements.Count ? TemplatedItems.ViewOf(_items.Elements[index]) : null;
        return current == null ? Array.Empty<IVisualTreeElement>() : new IVisualTreeElement[] { current };
    }

    public void MoveNext()
    {
        var count = _items.Items.Count;
        if (count > 0 && (CurrentIndex < count - 1 || HasLooping))
        {
            CurrentIndex = (CurrentIndex + 1) % count;
        }
    }

    public void MovePrevious()
    {
        var count = _items.Items.Count;
        if (count > 0 && (CurrentIndex > 0 || HasLooping))
        {
            CurrentIndex = (CurrentIndex - 1 + count) % count;
        }
    }

    private int Clamp(int index)
    {
        var count = _items?.Items.Count ?? 0;
        return count == 0 ? 0 : Math.Clamp(index, 0, count - 1);
    }
}
