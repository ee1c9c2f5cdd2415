// Stand-in for Syncfusion.Maui.ListView: DragDropController, whether a dropped item is also moved in the items source.
namespace Syncfusion.Maui.ListView;

public class DragDropController
{
    public bool UpdateSource { get; set; }
}
