// Stand-in for MAUI: SwipeView, content with swipe items revealed by a swipe (Open/Close only record whether it is open).
using Microsoft.Maui.Dispatching;

namespace Microsoft.Maui.Controls;

public class SwipeView : ContentView
{
    public static readonly BindableProperty LeftItemsProperty = CreateItemsProperty(nameof(LeftItems));

    public static readonly BindableProperty RightItemsProperty = CreateItemsProperty(nameof(RightItems));

    public static readonly BindableProperty TopItemsProperty = CreateItemsProperty(nameof(TopItems));

    public static readonly BindableProperty BottomItemsProperty = CreateItemsProperty(nameof(BottomItems));
    public SwipeItems LeftItems
    {
        get => (SwipeItems)GetValue(LeftItemsProperty);
        set => SetValue(LeftItemsProperty, value);
    }

    public SwipeItems RightItems
    {
        get => (SwipeItems)GetValue(RightItemsProperty);
        set => SetValue(RightItemsProperty, value);
    }

    public SwipeItems TopItems
    {
        get => (SwipeItems)GetValue(TopItemsProperty);
        set => SetValue(TopItemsProperty, value);
    }

    public SwipeItems BottomItems
    {
        get => (SwipeItems)GetValue(BottomItemsProperty);
        set => SetValue(BottomItemsProperty, value);
    }

    public bool IsOpen { get; private set; }

    /// <summary>
    /// In this stub openSwipeItem and animated are ignored. In MAUI they choose which side of items
    /// is revealed and whether the swipe animates.
    /// </summary>
    public void Open(OpenSwipeItem openSwipeItem, bool animated = true)
    {
        IsOpen = true;
    }

    public void Close(bool animated = true)
    {
        IsOpen = false;
    }

    public Task CloseAsync()
    {
        return Dispatcher.DispatchAsync(() => Close());
    }

    private static BindableProperty CreateItemsProperty(string name)
    {
        return BindableProperty.Create(name, typeof(SwipeItems), typeof(SwipeView), null,
            propertyChanged: (b, o, n) => ((SwipeView)b).SwapChild((Element)o, (Element)n),
            defaultValueCreator: b =>
            {
                var items = new SwipeItems();
                ((SwipeView)b).AddLogicalChild(items);
                return items;
            });
    }
}

public enum OpenSwipeItem
{
    LeftItems,
    TopItems,
    RightItems,
    BottomItems,
}
