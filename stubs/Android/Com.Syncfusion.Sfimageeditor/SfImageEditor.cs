// Stand-in for Com.Syncfusion.Sfimageeditor (Syncfusion's Android image editor binding): imported but unused by the app; SfImageEditor is here so the using resolves.
namespace Com.Syncfusion.Sfimageeditor;

public sealed class SfImageEditor
{
    private SfImageEditor()
    {
    }
}
