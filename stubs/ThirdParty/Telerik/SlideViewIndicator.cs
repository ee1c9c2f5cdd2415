// Stand-in for Telerik.Maui.Controls: SlideViewIndicator, the row of dots under a slide view (styled by its IndicatorStyle).
using Microsoft.Maui.Controls;

namespace Telerik.Maui.Controls;

public class SlideViewIndicator : View
{
    public static readonly BindableProperty MaxVisibleItemsProperty = BindableProperty.Create(nameof(MaxVisibleItems), typeof(int), typeof(SlideViewIndicator), 7);

    public int MaxVisibleItems
    {
        get => (int)GetValue(MaxVisibleItemsProperty);
        set => SetValue(MaxVisibleItemsProperty, value);
    }
}
