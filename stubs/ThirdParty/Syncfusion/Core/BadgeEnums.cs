// Stand-in for Syncfusion.Maui.Core: where a badge sits on its content, and its predefined look.
namespace Syncfusion.Maui.Core;

public enum BadgePosition
{
    TopRight,
    Bottom,
}

public enum BadgeType
{
    None,
}
