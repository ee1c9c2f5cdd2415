// Stand-in for MAUI: ToolbarItem, a menu item on a page's toolbar.
namespace Microsoft.Maui.Controls;

public class ToolbarItem : MenuItem
{
    public ToolbarItemOrder Order { get; set; }

    public int Priority { get; set; }
}
