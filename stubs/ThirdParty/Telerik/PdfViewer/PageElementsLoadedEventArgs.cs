// Stand-in for Telerik.Maui.Controls.PdfViewer: PageElementsLoadedEventArgs, raised once the viewer has loaded a document's pages.
namespace Telerik.Maui.Controls.PdfViewer;

public class PageElementsLoadedEventArgs : EventArgs
{
}
