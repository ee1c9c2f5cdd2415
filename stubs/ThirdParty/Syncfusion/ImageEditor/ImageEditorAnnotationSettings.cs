// Stand-in for Syncfusion.Maui.ImageEditor: ImageEditorAnnotationSettings, what every annotation has (its identity).
namespace Syncfusion.Maui.ImageEditor;

public abstract class ImageEditorAnnotationSettings
{
    public object Id { get; set; }
}
