// Stand-in for Syncfusion.Maui.ImageEditor: ImageEditorToolbarGroupItem, buttons shown together in a toolbar.
namespace Syncfusion.Maui.ImageEditor;

public class ImageEditorToolbarGroupItem : IImageEditorToolbarItem
{
    public string Name { get; set; }

    public IList<ImageEditorToolbarItem> Items { get; } = new List<ImageEditorToolbarItem>();
}
