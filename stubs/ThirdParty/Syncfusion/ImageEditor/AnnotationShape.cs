// Stand-in for Syncfusion.Maui.ImageEditor: AnnotationShape, the kind of shape AddShape starts drawing.
namespace Syncfusion.Maui.ImageEditor;

public enum AnnotationShape
{
    Pen,
}
