// Stand-in for MAUI: CollectionView, a selectable items view.
namespace Microsoft.Maui.Controls;

public class CollectionView : SelectableItemsView
{
}
