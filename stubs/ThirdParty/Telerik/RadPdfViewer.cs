// Stand-in for Telerik.Maui.Controls: RadPdfViewer. It holds the document source it is given (for the host to list) and,
// once it is on screen (after the work that set Source), checks that the source is a PDF and raises PageElementsLoaded,
// or SourceException when it is not.
// Nothing is rendered.
using Microsoft.Maui.Controls;
using Telerik.Maui.Controls.PdfViewer;

namespace Telerik.Maui.Controls;

/// <summary>
/// Each Source change bumps a version number, and a dispatched Load whose version is no longer
/// current does nothing, so only the latest source raises an event. The check reads just the first
/// five bytes for the PDF header. Read failures of the listed kinds become SourceException, and any
/// other exception escapes.
/// </summary>
public class RadPdfViewer : View
{
    public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(DocumentSource), typeof(RadPdfViewer), null,
        propertyChanged: (b, o, n) => ((RadPdfViewer)b).OnSourceChanged((DocumentSource)n));

    public static readonly BindableProperty MaxZoomLevelProperty = BindableProperty.Create(nameof(MaxZoomLevel), typeof(double), typeof(RadPdfViewer), 4d);

    private int _loadVersion;

    public event EventHandler<PageElementsLoadedEventArgs> PageElementsLoaded;

    public event EventHandler<SourceExceptionEventArgs> SourceException;

    public DocumentSource Source
    {
        get => (DocumentSource)GetValue(SourceProperty);
        set => SetValue(SourceProperty, value);
    }

    public double MaxZoomLevel
    {
        get => (double)GetValue(MaxZoomLevelProperty);
        set => SetValue(MaxZoomLevelProperty, value);
    }

    public bool IsDocumentLoaded { get; private set; }

    private void OnSourceChanged(DocumentSource source)
    {
        IsDocumentLoaded = false;
        var version = ++_loadVersion;
        if (source != null)
        {
            Dispatcher.Dispatch(() => Load(source, version));
        }
    }

    private void Load(DocumentSource source, int version)
    {
        if (version != _loadVersion)
        {
            return;
        }
        try
        {
            using var stream = source.Open();
            var header = new byte[5];
            if (stream.ReadAtLeast(header, header.Length, throwOnEndOfStream: false) < header.Length || System.Text.Encoding.ASCII.GetString(header) != "%PDF-")
            {
                Console.Error.WriteLine($"RadPdfViewer: {source} is not a PDF document.");
                SourceException?.Invoke(this, new SourceExceptionEventArgs(new InvalidDataException($"{source} is not a PDF document")));
                return;
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
        {
            Console.Error.WriteLine($"RadPdfViewer: {source} could not be read: {ex.Message}");
            SourceException?.Invoke(this, new SourceExceptionEventArgs(ex));
            return;
        }
        IsDocumentLoaded = true;
        PageElementsLoaded?.Invoke(this, new PageElementsLoadedEventArgs());
    }
}
