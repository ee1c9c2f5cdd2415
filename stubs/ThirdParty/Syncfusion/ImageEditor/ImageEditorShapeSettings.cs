// Stand-in for Syncfusion.Maui.ImageEditor: ImageEditorShapeSettings, the colour and stroke width of a shape annotation.
using Microsoft.Maui.Graphics;

namespace Syncfusion.Maui.ImageEditor;

public class ImageEditorShapeSettings : ImageEditorAnnotationSettings
{
    public Color Color { get; set; } = Colors.Black;

    public double StrokeThickness { get; set; } = 2;
}
