// Stand-in for Syncfusion.Maui.ImageEditor: ImageEditorToolbarItem, one named button of a toolbar.
namespace Syncfusion.Maui.ImageEditor;

public class ImageEditorToolbarItem : IImageEditorToolbarItem
{
    public string Name { get; set; }

    public bool IsVisible { get; set; } = true;
}
