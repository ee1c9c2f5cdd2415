// Stand-in for Telerik.Maui.Controls.Compatibility: the namespace the app imports (nothing in it is called).
namespace Telerik.Maui.Controls.Compatibility;

internal static class NamespaceMarker
{
}
