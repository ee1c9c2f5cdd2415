/*
 * Code-behind for a page listing alerts. It creates its own AlertViewModel as binding context, has
 * it load items when the page appears with an empty list, and passes list selections and taps to
 * the view model's SelectAlert. Two button handlers open modal pages for an alert's attachment,
 * either a PDF tooltip document or a video, and skip the tap while the view model's IsBusy flag is
 * set. The tooltip path first makes sure the document is downloaded, and shows a toast if that
 * fails.
 */
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Models.Domain;
using MitaNex.Mobile.ViewModels;
using MitaNex.Mobile.Resources.Translations;
using CommunityToolkit.Maui.Core;

namespace MitaNex.Mobile.Views;

public partial class AlertsPage : BasePage
{
    /// <summary>
    /// Returns null if BindingContext holds anything other than an AlertViewModel.
    /// </summary>
    private AlertViewModel? ViewModel => BindingContext as AlertViewModel;

    /// <summary>
    /// Builds an alerts page bound to the shared alerts view model.
    /// </summary>
    public AlertsPage()
    {
        InitializeComponent();
        BindingContext = new AlertViewModel();
    }

    /// <summary>
    /// Loads the first page of alerts when the page opens with an empty list.
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();
        // The null-conditional comparison is false when ViewModel is null, so Execute is reached
        // only with a view model; an existing list is kept when the user returns to the page.
        if (ViewModel?.Items.Count == 0)
        {
            ViewModel.LoadItemsCommand.Execute(null);
        }
    }

    /// <summary>
    /// Stores the selected alert and clears the native list selection.
    /// </summary>
    async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
        if (e.SelectedItem is not null)
        {
            await ViewModel.SelectAlert(e.SelectedItem as Alert);
            // Clearing the selection lets SelectedItemChanged fire again if the same alert is
            // chosen twice in a row.
            AllAlertsList.SelectedItem = null;
        }
    }

    /// <summary>
    /// Selects the tapped alert after the native list item tap completes.
    /// </summary>
    async void AllAlertsList_ItemTapped(object sender, Syncfusion.Maui.ListView.ItemTappedEventArgs e)
    {
        if (e.DataItem is not null)
        {
            await ViewModel.SelectAlert(e.DataItem as Alert);

            // The refresh is queued on the main thread only after SelectAlert has completed.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                AllAlertsList.RefreshItem(-1, -1);
            });
        }
    }

    /// <summary>
    /// Opens the selected alert's tooltip document in a modal PDF viewer.
    /// </summary>
    private void OnToolTipDocumentTapped(object sender, EventArgs e)
    {
        // While IsBusy is set, further document taps are ignored.
        if (!ViewModel.IsBusy)
        {
            try
            {
                var myalert = (sender as Button).CommandParameter as Alert;

                if (myalert != null)
                {             
                    // IsBusy is set inside the queued delegate, so it becomes true only when the
                    // main thread runs it.
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        ViewModel.IsBusy = true;
                        try
                        {
                            var tooltipDocumentViewModel = TooltipDocumentViewModel.ForAlert(myalert.ToolTipDocumentFileName, myalert.ID);
                            MitaNex.Mobile.Diagnostics.LocalDiagnostics.LogEvent($"Opening Tooltip Document: {myalert.ToolTipDocumentFileName}");
                            // The prompt method is passed in as a callback; a false result clears
                            // busy first, so the toast and early return do not leave taps blocked.
                            if (!await tooltipDocumentViewModel.EnsureDownloadAsync(ShowTooltipDocumentDownloadRequiredMessage))
                            {
                                ViewModel.IsBusy = false;
                                await ToastService.ShowLongToastAsync(AppResources.UnableToOpenDoc_NoConnection);
                                return;
                            }

                            ToolTipPDFViewPage pdfToolTip = new ToolTipPDFViewPage(tooltipDocumentViewModel)
                            {
                                Title = myalert.AlertTitle
                            };

                            await Navigation.PushModalAsync(pdfToolTip);

                            // Busy is cleared once the modal push completes; the catch below also
                            // clears it, so an exception does not keep later taps ignored.
                            ViewModel.IsBusy = false;
                        }
                        catch (Exception ex)
                        {
                            ViewModel.IsBusy = false;
                            Logging.LogException(ex);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                ViewModel.IsBusy = false;
                Logging.LogException(ex);
            }
        }
    }
    /// <summary>
    /// Plays the selected alert's video URL in a modal video page.
    /// </summary>
    private void OnVideoUrlTapped(object sender, EventArgs e)
    {
        if (!ViewModel.IsBusy)
        {   
            try
            {
                var myalert = (sender as Button).CommandParameter as Alert;

                if (myalert != null)
                {   
                    ViewModel.IsBusy = true;
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        
                        string URL = myalert.VideoUrl;
                        // Values not starting with "http" in any letter case are treated as file
                        // names: GetLeftPart(Authority) keeps the API URL's scheme, host and port
                        // and drops its path, then "/MediaUploads/" and the file name are
                        // appended.
                        if (!URL.ToLower().StartsWith("http"))
                        {
                            var LocationURI = new Uri(ApplicationVariable.APIUrl);
                            URL = LocationURI.GetLeftPart(UriPartial.Authority) + "/MediaUploads/" + myalert.VideoUrl;
                        }
                        VideoViewPage videoViewPage = new VideoViewPage(URL);

                        await Navigation.PushModalAsync(videoViewPage);

                        // The modal stays open until the video page reports a result, and is then
                        // popped if any modal is still on the stack.
                        await videoViewPage.GetPageResult();

                        if (Navigation.ModalStack.Count > 0)
                            await Navigation.PopModalAsync();
                    });
                }
            }
            catch(Exception ex)
            {
                Logging.LogException(ex);
            }

            ViewModel.IsBusy = false;
        }
    }

    /// <summary>
    /// Shows the download-required dialog and completes when the user dismisses it with OK.
    /// </summary>
    private async Task ShowTooltipDocumentDownloadRequiredMessage()
    {
        await DisplayAlert(
            AppResources.DownloadRequired,
            AppResources.DownloadRequiredMessage,
            AppResources.OK);
    }

}
