// Stand-in for Syncfusion.Maui.ImageEditor: ToolbarItemSelectedEventArgs, the toolbar item the user tapped.
namespace Syncfusion.Maui.ImageEditor;

public class ToolbarItemSelectedEventArgs : EventArgs
{
    internal ToolbarItemSelectedEventArgs(ImageEditorToolbarItem toolbarItem)
    {
        ToolbarItem = toolbarItem;
    }

    public ImageEditorToolbarItem ToolbarItem { get; }
}
