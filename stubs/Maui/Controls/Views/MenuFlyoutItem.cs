// Stand-in for MAUI: MenuFlyoutItem, an item of a context or flyout menu.
namespace Microsoft.Maui.Controls;

public class MenuFlyoutItem : MenuItem
{
}
