// Stand-in for Syncfusion.Maui.ImageEditor: ImageEditorToolbar, one toolbar of the editor (header or footer).
namespace Syncfusion.Maui.ImageEditor;

public class ImageEditorToolbar
{
    public IList<IImageEditorToolbarItem> ToolbarItems { get; } = new List<IImageEditorToolbarItem>();
}
