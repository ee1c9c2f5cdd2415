/*
 * Lists one level of a document library and acts on taps, toolbar commands and searches. The first
 * appearance initialises a subfolder's view model and builds the toolbar, and every appearance
 * reloads the lists unless a search is showing. A tapped folder opens another of these pages on a
 * child view model. A tapped document is downloaded if needed and then opened in the PDF viewer.
 */
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Enums;
using MitaNex.Mobile.Models;
using MitaNex.Mobile.Resources.Translations;
using MitaNex.Mobile.ViewModels;
using Mopups.Services;
using DocumentDistributorDocument = MitaNex.Mobile.Models.Domain.DocumentDistributorDocument;
using DocumentDistributorFolder = MitaNex.Mobile.Models.Domain.DocumentDistributorFolder;

namespace MitaNex.Mobile.Views;

/// <summary>
/// A document library: its folders and documents, a folder's documents, or the unread / favourite documents.
/// </summary>
public partial class DocumentDistributorItemDetailPage : BasePage
{
    private bool _loaded;

    public DocumentDistributorItemDetailPage()
    {
        InitializeComponent();
    }

    private DocumentDistributorItemViewModel ViewModel => BindingContext as DocumentDistributorItemViewModel;

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        try
        {
            // Only the first appearance initialises a subfolder's view model and adds the toolbar
            // items; later appearances, such as returning after a pushed page is popped, would
            // otherwise add them again.
            if (!_loaded)
            {
                _loaded = true;
                if (ViewModel.IsSubFolder)
                {
                    await ViewModel.InitialiseViewModel();
                }
                SetupToolbar();
            }

            // documents read or favoured meanwhile change the lists
            if (string.IsNullOrEmpty(searchBar.Text))
            {
                // Skipped while the search box has text, so coming back to the page keeps the
                // search results.
                ViewModel.LoadItemsCommand.Execute(null);
            }
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
        }
    }

    private void SetupToolbar()
    {
        if (ViewModel.IsUnreadDocumentApp)
        {
            ToolbarItems.Add(new ToolbarItem { Text = AppResources.ClearAll, Command = new Command(async () => await ClearAllUnreadAsync()) });
        }

        if (ViewModel.IsSubFolder)
        {
            ToolbarItems.Add(new ToolbarItem { Text = AppResources.UploadPdf, Command = new Command(async () => await UploadPdfAsync()) });
        }

        if (ViewModel.FolderAcceptsFilingFromSite)
        {
            ToolbarItems.Add(new ToolbarItem { Text = AppResources.New, Command = new Command(async () => await NewRecordAsync()) });
        }
    }

    private async void DocumentList_ItemTapped(object sender, ItemTappedEventArgs e)
    {
        // Clears the row's selection so the tapped row does not stay selected.
        documentList.SelectedItem = null;

        try
        {
            switch (e.Item)
            {
                case DocumentDistributorFolder folder:
                    // The child view model is built from this page's view model with the tapped
                    // folder's reference and title.
                    var folderViewModel = new DocumentDistributorItemViewModel(ViewModel, folder.Reference, folder.Title);
                    await Navigation.PushAsync(new DocumentDistributorItemDetailPage { BindingContext = folderViewModel });
                    break;
                case DocumentDistributorDocument document:
                    await OpenDocumentAsync(document);
                    break;
            }
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
        }
    }

    private async Task OpenDocumentAsync(DocumentDistributorDocument document)
    {
        var documentViewModel = new DocumentViewModel(document);
        ViewModel.IsBusy = true;
        // The busy flag covers only the download; the callback passed in shows a please-wait
        // toast.
        var available = await documentViewModel.EnsureDownloadAsync(() => ToastService.ShowShortToastAsync(AppResources.PleaseWaitDocumentDownloading));
        ViewModel.IsBusy = false;

        if (available)
        {
            // A document filed from a site carries its data collector's id, and that collector's
            // name is passed to the viewer; other documents get an empty name.
            var dataCollectorName = document.FileFromSiteDataCollectorId.HasValue ? await ViewModel.GetDataCollectorName(document.FileFromSiteDataCollectorId.Value) : string.Empty;
            await Navigation.PushModalAsync(new PDFViewPage(documentViewModel) { DataCollectorName = dataCollectorName });
        }
        else
        {
            await DisplayAlert(AppResources.DownloadRequired, AppResources.UnableToOpenDoc_NoConnection, AppResources.OK);
        }
    }

    /// <summary>
    /// A new record of one of the data collectors that file into this folder and that the home list shows, chosen in a popup.
    /// </summary>
    private async Task NewRecordAsync()
    {
        // The popup offers the collectors that file into this folder and that the home list shows
        // as visible data collectors. With {3: A, 5: B} and only 5 visible, the popup lists B
        // alone.
        var shown = ViewModel.RootViewModel.Items.Where(i => i.AppType == AppType.DataCollector && i.IsVisible).Select(i => i.AppID);
        var popup = new DataCollectorSelectionPopupPage(ViewModel.FilingFromSiteDataCollectors.Where(d => shown.Contains(d.Key)).Select(d => d.Value).ToArray());
        await MopupService.Instance.PushAsync(popup);
        var name = await popup.GetSelectedDataCollector();

        if (!string.IsNullOrEmpty(name))
        {
            // The chosen name is mapped back to its id; if two collectors share a name, the first
            // match wins.
            int dataCollectorId = ViewModel.FilingFromSiteDataCollectors.First(d => d.Value == name).Key;
            await Navigation.PushModalAsync(DataCollectorSubmissionDetailPage.CreatePage(name, new DataCollectorSubmissionViewModel(dataCollectorId)));
        }
    }

    private async Task ClearAllUnreadAsync()
    {
        if (await DisplayAlert(AppResources.ClearAll, AppResources.ClearAllConfirmation, AppResources.Yes, AppResources.No))
        {
            await ViewModel.ClearAllUnRead();
            // Refreshed after the change so the list reflects it.
            ViewModel.Refresh();
        }
    }

    private async Task UploadPdfAsync()
    {
        var file = await FilePicker.Default.PickAsync(new PickOptions { PickerTitle = AppResources.UploadPdf, FileTypes = FilePickerFileType.Pdf });
        // A null file means the picker was cancelled; nothing is uploaded unless the user then
        // confirms.
        if (file != null && await DisplayAlert(AppResources.UploadPdf, AppResources.DocumentUploadSure, AppResources.Yes, AppResources.No))
        {
            LocalDiagnostics.LogEvent($"Adding document {file.FileName} to folder {ViewModel.FolderName}");
            await ViewModel.AddNewDocument(file.FileName, file.FullPath, ViewModel.FolderReferenceID);
            ViewModel.Refresh();
        }
    }

    private async void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
    {
        // An emptied search box reloads the full lists; any other text runs a search.
        if (string.IsNullOrEmpty(e.NewTextValue))
        {
            ViewModel.LoadItemsCommand.Execute(null);
        }
        else
        {
            await ViewModel.SearchAsync(e.NewTextValue);
        }
    }
}
