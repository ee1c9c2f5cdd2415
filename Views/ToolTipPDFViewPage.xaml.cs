/*
 * Displays a PDF in a Telerik PdfViewer, with the view model's IsBusy flag as the loading state.
 * The constructor sets the binding context before wiring the viewer. IsBusy is set true once the
 * source is assigned, and cleared when page elements load, the source fails, or the page
 * disappears. The back button pops the modal page only while not busy.
 */
using MitaNex.Mobile.ViewModels;

namespace MitaNex.Mobile.Views;

/// <summary>
/// This page is used for displaying pdfs
/// </summary>
public partial class ToolTipPDFViewPage : ContentPage
{
    /// <summary>
    /// gets the viewmodel for this page
    /// </summary>
    /// <value>The view model.</value>
    private TooltipDocumentViewModel ViewModel => BindingContext as TooltipDocumentViewModel;

    /// <summary>
    /// Initializes a new instance of the <see cref="ToolTipPDFViewPage"/> class.
    /// </summary>
    /// <param name="viewModel">The view model.</param>
    public ToolTipPDFViewPage(TooltipDocumentViewModel viewModel)
    {
        // Must come before InitialisePdfViewer, which reads ViewModel by casting BindingContext.
        BindingContext = viewModel;
        InitializeComponent();
        InitialisePdfViewer();
    }

    private void InitialisePdfViewer()
    {
        try
        {
            string documentPath = ViewModel.GetDocumentPath();
            // Both handlers attached here are detached in OnDisappearing.
            pdfView.SourceException += PdfView_SourceException;
            pdfView.Source = documentPath;
            pdfView.MaxZoomLevel = 10;
            pdfView.PageElementsLoaded += PdfView_PageElementsLoaded;
            pdfView.IsVisible = true;
            ViewModel.IsBusy = true;
        }
        catch (Exception ex)
        {
            // Any exception while opening the document is logged, and the page remains without a
            // loaded source.
            Diagnostics.Logging.LogException(ex);
        }
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        titleLabel.Text = Title;
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Clears the loading state even if neither viewer event fired.
        ViewModel.IsBusy = false;
        pdfView.PageElementsLoaded -= PdfView_PageElementsLoaded;
        pdfView.SourceException -= PdfView_SourceException;
    }

    private void PdfView_SourceException(object sender, EventArgs e)
    {
        ViewModel.IsBusy = false;
    }

    private void PdfView_PageElementsLoaded(object sender, Telerik.Maui.Controls.PdfViewer.PageElementsLoadedEventArgs e)
    {
        ViewModel.IsBusy = false;
    }

    private async void OnBackClicked(object sender, EventArgs e)
    {
        // Back taps are ignored while loading, and nothing is popped when the modal stack is
        // empty.
        if (!ViewModel.IsBusy && Navigation.ModalStack.Count > 0)
        {
            await Navigation.PopModalAsync();
        }
    }
}
