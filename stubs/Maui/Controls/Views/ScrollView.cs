// Stand-in for MAUI: ScrollView, one content view that can be scrolled. Scrolling only records the position.
namespace Microsoft.Maui.Controls;

[ContentProperty(nameof(Content))]
public class ScrollView : View
{
    public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ScrollView), null,
        propertyChanged: (b, o, n) => ((ScrollView)b).OnContentChanged((View)o, (View)n));

    public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(ScrollView), default(Thickness));

    public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(ScrollOrientation), typeof(ScrollView), ScrollOrientation.Vertical);

    public static readonly BindableProperty HorizontalScrollBarVisibilityProperty = BindableProperty.Create(nameof(HorizontalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ScrollView), ScrollBarVisibility.Default);

    public static readonly BindableProperty VerticalScrollBarVisibilityProperty = BindableProperty.Create(nameof(VerticalScrollBarVisibility), typeof(ScrollBarVisibility), typeof(ScrollView), ScrollBarVisibility.Default);

    private static readonly BindablePropertyKey ScrollXPropertyKey = BindableProperty.CreateReadOnly(nameof(ScrollX), typeof(double), typeof(ScrollView), 0d);

    private static readonly BindablePropertyKey ScrollYPropertyKey = BindableProperty.CreateReadOnly(nameof(ScrollY), typeof(double), typeof(ScrollView), 0d);

    public static readonly BindableProperty ScrollXProperty = ScrollXPropertyKey.BindableProperty;

    public static readonly BindableProperty ScrollYProperty = ScrollYPropertyKey.BindableProperty;

    public View Content
    {
        get => (View)GetValue(ContentProperty);
        set => SetValue(ContentProperty, value);
    }

    public Thickness Padding
    {
        get => (Thickness)GetValue(PaddingProperty);
        set => SetValue(PaddingProperty, value);
    }

    public ScrollOrientation Orientation
    {
        get => (ScrollOrientation)GetValue(OrientationProperty);
        set => SetValue(OrientationProperty, value);
    }

    public ScrollBarVisibility HorizontalScrollBarVisibility
    {
        get => (ScrollBarVisibility)GetValue(HorizontalScrollBarVisibilityProperty);
        set => SetValue(HorizontalScrollBarVisibilityProperty, value);
    }

    public ScrollBarVisibility VerticalScrollBarVisibility
    {
        get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty);
        set => SetValue(VerticalScrollBarVisibilityProperty, value);
    }

    public double ScrollX => (double)GetValue(ScrollXProperty);

    public double ScrollY => (double)GetValue(ScrollYProperty);

    /// <summary>
    /// Only records the position. It is clamped below at 0 with no upper bound, animated is ignored
    /// and no Scrolled event is raised, unlike MAUI.
    /// </summary>
    public Task ScrollToAsync(double x, double y, bool animated)
    {
        SetValue(ScrollXPropertyKey, Math.Max(0, x));
        SetValue(ScrollYPropertyKey, Math.Max(0, y));
        return Task.CompletedTask;
    }

    /// <summary>
    /// pos is ignored and the element's own X and Y come back, while MAUI works the offset out from
    /// pos and the sizes of the element and the scroll view.
    /// </summary>
    public Microsoft.Maui.Graphics.Point GetScrollPositionForElement(VisualElement item, ScrollToPosition pos)
    {
        return new Microsoft.Maui.Graphics.Point(item?.X ?? 0, item?.Y ?? 0);
    }

    private void OnContentChanged(View oldContent, View newContent)
    {
        RemoveLogicalChild(oldContent);
        AddLogicalChild(newContent);
    }
}
