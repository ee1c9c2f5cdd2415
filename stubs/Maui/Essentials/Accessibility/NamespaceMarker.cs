// Stand-in for MAUI Essentials: the Microsoft.Maui.Accessibility namespace (imported globally by MAUI projects; nothing in it is called).
namespace Microsoft.Maui.Accessibility;

internal static class NamespaceMarker
{
}
