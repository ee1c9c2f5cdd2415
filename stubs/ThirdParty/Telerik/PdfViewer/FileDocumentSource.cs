// Stand-in for Telerik.Maui.Controls.PdfViewer: FileDocumentSource, a PDF document read from a file.
namespace Telerik.Maui.Controls.PdfViewer;

public class FileDocumentSource : DocumentSource
{
    public FileDocumentSource(string path)
    {
        ArgumentException.ThrowIfNullOrEmpty(path);
        Path = path;
    }

    public string Path { get; }

    public override string ToString() => $"File: {Path}";

    internal override Stream Open() => File.OpenRead(Path);
}
