// Stand-in for MAUI: the Grid's instance form of setting a child's row span (grid.SetRowSpan(view, span)).
namespace Microsoft.Maui.Controls;

public static class GridExtensions
{
    public static void SetRowSpan(this Grid grid, IView view, int span)
    {
        Grid.SetRowSpan((BindableObject)view, span);
    }
}
