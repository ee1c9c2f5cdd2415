// Stand-in for Syncfusion.Maui.ListView: the list view's sizing, selection and drag modes.
namespace Syncfusion.Maui.ListView;

public enum AutoFitMode
{
    None,
    Height,
}

public enum ListViewSelectionMode
{
    None,
    Single,
    Multiple,
}

public enum DragStartMode
{
    None,
    OnDragIndicator,
}
