// Stand-in for Telerik.Maui.Controls.PdfViewer: SourceExceptionEventArgs, raised when the viewer cannot load its document.
namespace Telerik.Maui.Controls.PdfViewer;

public class SourceExceptionEventArgs : EventArgs
{
    public SourceExceptionEventArgs(Exception exception)
    {
        Exception = exception;
    }

    public Exception Exception { get; }
}
