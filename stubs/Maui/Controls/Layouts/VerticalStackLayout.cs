// Stand-in for MAUI: VerticalStackLayout, children stacked top to bottom.
namespace Microsoft.Maui.Controls;

public class VerticalStackLayout : StackBase
{
}
