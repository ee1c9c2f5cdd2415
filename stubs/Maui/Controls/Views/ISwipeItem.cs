// Stand-in for MAUI: an item a SwipeView reveals.
namespace Microsoft.Maui;

public interface ISwipeItem : IElement
{
}
