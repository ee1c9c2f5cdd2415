// Stand-in for MAUI: the directions a binding carries values in.
namespace Microsoft.Maui.Controls;

public enum BindingMode
{
    Default,
    TwoWay,
    OneWay,
    OneWayToSource,
    OneTime,
}
