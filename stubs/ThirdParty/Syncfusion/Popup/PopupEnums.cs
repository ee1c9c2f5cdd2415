// Stand-in for Syncfusion.Maui.Popup: how a popup sizes itself, animates, and where it opens relative to a view.
namespace Syncfusion.Maui.Popup;

public enum PopupAutoSizeMode
{
    None,
    Width,
    Height,
    Both,
}

public enum PopupAnimationMode
{
    Zoom,
    None,
}

public enum PopupRelativePosition
{
    AlignRight,
    AlignToRightOf,
}
