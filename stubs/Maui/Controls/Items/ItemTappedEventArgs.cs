// Stand-in for MAUI: the item a ListView row tap hit.
namespace Microsoft.Maui.Controls;

public class ItemTappedEventArgs : EventArgs
{
    public ItemTappedEventArgs(object group, object item, int itemIndex)
    {
        Group = group;
        Item = item;
        ItemIndex = itemIndex;
    }

    public object Group { get; }

    public object Item { get; }

    public int ItemIndex { get; }
}
