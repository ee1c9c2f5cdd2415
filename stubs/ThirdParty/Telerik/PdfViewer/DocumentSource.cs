// Stand-in for Telerik.Maui.Controls.PdfViewer: DocumentSource, where a PDF viewer reads its document from (a file path here).
namespace Telerik.Maui.Controls.PdfViewer;

public abstract class DocumentSource
{
    public static implicit operator DocumentSource(string path) => path == null ? null : new FileDocumentSource(path);

    internal abstract Stream Open();
}
