// Stand-in for CommunityToolkit.Maui.Behaviors: the namespace the app imports (nothing in it is called).
namespace CommunityToolkit.Maui.Behaviors;

internal static class NamespaceMarker
{
}
