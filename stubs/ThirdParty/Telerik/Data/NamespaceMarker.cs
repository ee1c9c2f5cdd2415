// Stand-in for Telerik.Data.Core.Fields: the namespace the app imports (nothing in it is called).
namespace Telerik.Data.Core.Fields;

internal static class NamespaceMarker
{
}
