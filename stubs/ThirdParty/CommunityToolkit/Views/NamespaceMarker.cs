// Stand-in for CommunityToolkit.Maui.Views: the namespace the app imports (nothing in it is called).
namespace CommunityToolkit.Maui.Views;

internal static class NamespaceMarker
{
}
