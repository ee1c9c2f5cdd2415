// Stand-in for Syncfusion.Maui.ImageEditor: one pen stroke drawn on the image (points in image pixels), an annotation of its own.
using Microsoft.Maui.Graphics;

namespace Syncfusion.Maui.ImageEditor;

public sealed class ImageEditorPenStroke
{
    internal ImageEditorPenStroke(ImageEditorShapeSettings settings, IReadOnlyList<Point> points)
    {
        Settings = settings;
        Points = points;
    }

    public ImageEditorShapeSettings Settings { get; }

    public IReadOnlyList<Point> Points { get; }
}
