// Stand-in for Telerik.Maui.Controls: NavigationButtonsVisibility, whether a slide view shows its previous/next buttons.
namespace Telerik.Maui.Controls;

public enum NavigationButtonsVisibility
{
    Auto,
    Visible,
    Collapsed,
}
