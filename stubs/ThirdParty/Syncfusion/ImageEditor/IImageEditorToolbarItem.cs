// Stand-in for Syncfusion.Maui.ImageEditor: IImageEditorToolbarItem, an entry of an image editor toolbar (an item or a group).
namespace Syncfusion.Maui.ImageEditor;

public interface IImageEditorToolbarItem
{
    string Name { get; }
}
