// Stand-in for Syncfusion.Maui.ListView: ItemDraggingEventArgs and DragAction, a step of an item being dragged to a new place.
namespace Syncfusion.Maui.ListView;

public enum DragAction
{
    Start,
    Drop,
}

public class ItemDraggingEventArgs : EventArgs
{
    internal ItemDraggingEventArgs(DragAction action, object dataItem, int oldIndex, int newIndex)
    {
        Action = action;
        DataItem = dataItem;
        OldIndex = oldIndex;
        NewIndex = newIndex;
    }

    public DragAction Action { get; }

    public object DataItem { get; }

    public int OldIndex { get; }

    public int NewIndex { get; }

    public bool Cancel { get; set; }
}
