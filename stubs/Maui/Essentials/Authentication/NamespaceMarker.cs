// Stand-in for MAUI Essentials: the Microsoft.Maui.Authentication namespace (imported globally by MAUI projects; nothing in it is called).
namespace Microsoft.Maui.Authentication;

internal static class NamespaceMarker
{
}
