// Stand-in for Syncfusion.Maui.ImageEditor: the arguments of AnnotationSelected and AnnotationUnselected.
namespace Syncfusion.Maui.ImageEditor;

/// <summary>
/// Event arguments that carry the annotation settings given at construction.
/// </summary>
public class AnnotationSelectedEventArgs : EventArgs
{
    internal AnnotationSelectedEventArgs(ImageEditorAnnotationSettings settings)
    {
        AnnotationSettings = settings;
    }

    public ImageEditorAnnotationSettings AnnotationSettings { get; }
}

public class AnnotationUnselectedEventArgs : EventArgs
{
    internal AnnotationUnselectedEventArgs(ImageEditorAnnotationSettings settings)
    {
        AnnotationSettings = settings;
    }

    public ImageEditorAnnotationSettings AnnotationSettings { get; }
}
