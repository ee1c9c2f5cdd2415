// Stand-in for MAUI: HorizontalStackLayout, children stacked left to right.
namespace Microsoft.Maui.Controls;

public class HorizontalStackLayout : StackBase
{
}
