// Stand-in for Syncfusion.Maui.ListView: ItemTappedEventArgs, the item a tap landed on.
namespace Syncfusion.Maui.ListView;

public class ItemTappedEventArgs : EventArgs
{
    internal ItemTappedEventArgs(object dataItem)
    {
        DataItem = dataItem;
    }

    public object DataItem { get; }
}
