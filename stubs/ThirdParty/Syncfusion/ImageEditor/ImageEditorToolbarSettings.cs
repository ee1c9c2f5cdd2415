// Stand-in for Syncfusion.Maui.ImageEditor: ImageEditorToolbarSettings, the look of the editor's toolbars.
using Microsoft.Maui.Controls;

namespace Syncfusion.Maui.ImageEditor;

public class ImageEditorToolbarSettings
{
    public Brush Background { get; set; }
}
