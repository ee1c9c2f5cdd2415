// Stand-in for MAUI: the kind of map shown.
namespace Microsoft.Maui.Maps;

public enum MapType
{
    Street,
    Satellite,
    Hybrid,
}
