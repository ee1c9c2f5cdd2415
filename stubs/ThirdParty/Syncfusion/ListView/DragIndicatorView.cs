// Stand-in for Syncfusion.Maui.ListView: DragIndicatorView, the handle inside an item a drag starts from (DragStartMode.OnDragIndicator).
using Microsoft.Maui.Controls;

namespace Syncfusion.Maui.ListView;

public class DragIndicatorView : ContentView
{
    public static readonly BindableProperty ListViewProperty = BindableProperty.Create(nameof(ListView), typeof(SfListView), typeof(DragIndicatorView), null);

    public SfListView ListView
    {
        get => (SfListView)GetValue(ListViewProperty);
        set => SetValue(ListViewProperty, value);
    }
}
