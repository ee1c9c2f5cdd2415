// Stand-in for Syncfusion.Maui.Core.Carousel: the namespace the app imports (nothing in it is called).
namespace Syncfusion.Maui.Core.Carousel;

internal static class NamespaceMarker
{
}
