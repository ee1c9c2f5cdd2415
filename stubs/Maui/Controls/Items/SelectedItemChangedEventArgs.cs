// Stand-in for MAUI: the item a ListView selected.
namespace Microsoft.Maui.Controls;

public class SelectedItemChangedEventArgs : EventArgs
{
    public SelectedItemChangedEventArgs(object selectedItem, int selectedItemIndex)
    {
        SelectedItem = selectedItem;
        SelectedItemIndex = selectedItemIndex;
    }

    public object SelectedItem { get; }

    public int SelectedItemIndex { get; }
}
