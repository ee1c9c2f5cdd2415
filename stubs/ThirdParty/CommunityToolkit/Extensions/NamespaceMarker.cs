// Stand-in for CommunityToolkit.Maui.Extensions: the namespace the app imports (nothing in it is called).
namespace CommunityToolkit.Maui.Extensions;

internal static class NamespaceMarker
{
}
