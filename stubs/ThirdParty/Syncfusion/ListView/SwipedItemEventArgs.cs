// Stand-in for Syncfusion.Maui.ListView: the arguments of a row's swipe having ended.
namespace Syncfusion.Maui.ListView;

public class SwipedItemEventArgs : EventArgs
{
}
