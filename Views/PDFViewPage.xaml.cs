/*
 * Shows a document's PDF in a Telerik viewer and runs a toolbar for confirming the document as
 * read, toggling it as a favourite, sharing the file and downloading a linked submission into a
 * data collector. The view model comes from BindingContext, and its IsBusy flag is raised when
 * loading starts. IsBusy is lowered when pages load, when the source fails or when the page
 * disappears. SetupToolbar reruns after each toolbar action so the icons follow the document's new
 * state. The download handler reads the public DataCollectorName field, which nothing in this
 * class assigns.
 */
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Enums;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Models.Domain;
using MitaNex.Mobile.Resources.Translations;
using MitaNex.Mobile.ViewModels;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Storage;
using System;
using System.Linq;
using Telerik.Maui.Controls.PdfViewer;

namespace MitaNex.Mobile.Views
{
    public partial class PDFViewPage
    {
        /// <summary>
        /// This is an "as" cast, so a BindingContext of another type gives null and every member
        /// access through ViewModel would then throw.
        /// </summary>
        private DocumentViewModel ViewModel
        {
            get
            {
                return BindingContext as DocumentViewModel;
            }
        }

        /// <summary>
        /// The download handler does nothing unless this holds a non-empty name.
        /// </summary>
        public string DataCollectorName = string.Empty;

        public PDFViewPage(DocumentViewModel viewModel)
        {
            // This is set before InitialisePdfViewer runs, because that method reads ViewModel,
            // which stays null until BindingContext holds the view model.
            BindingContext = viewModel;

            InitializeComponent();

            InitialisePdfViewer();
        }

        private void InitialisePdfViewer()
        {
            try
            {
                // If GetDocumentPath throws, no handlers are attached and IsBusy is left
                // unchanged; the exception is only logged.
                string path = ViewModel.GetDocumentPath();

                // The handler is attached before Source is assigned so that a failure from the
                // assignment can still reach it.
                pdfView.SourceException += this.PdfView_SourceException;
                pdfView.Source = path;
                pdfView.MaxZoomLevel = 10;
                pdfView.PageElementsLoaded += this.PdfView_PageElementsLoaded;
                pdfView.IsVisible = true;
                // IsBusy stays true until PageElementsLoaded or SourceException fires, or the page
                // disappears; while it is true, Back_Clicked ignores taps.
                ViewModel.IsBusy = true;
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // This clears the busy state in case loading never finished, then detaches both
            // handlers that InitialisePdfViewer added.
            ViewModel.IsBusy = false;
            pdfView.PageElementsLoaded -= this.PdfView_PageElementsLoaded;
            pdfView.SourceException -= this.PdfView_SourceException;
        }

        private void PdfView_PageElementsLoaded(object sender, PageElementsLoadedEventArgs e)
        {
            ViewModel.IsBusy = false;
        }

        private void PdfView_SourceException(object sender, SourceExceptionEventArgs e)
        {
            // Success and failure both end the busy state, so the page never stays blocked after a
            // load attempt.
            ViewModel.IsBusy = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The toolbar is rebuilt on every appearance, not just once at construction.
            SetupToolbar();
        }

        private async void Back_Clicked(object sender, EventArgs e)
        {
            //  Do nothing while busy.
            if (!ViewModel.IsBusy)
            {
                //  Leave if there is a pop up on the top of the stack.
                if (this.Navigation.ModalStack.Count > 0)
                {
                    // This pops the top modal page; when the modal stack is empty the tap does
                    // nothing.
                    await this.Navigation.PopModalAsync();
                }
            }
        }

        private async void ConfirmRead_Clicked(object sender, EventArgs e)
        {
            // SetupToolbar empties the button text once ReadDateTime is set, so a tap on an
            // already-read document is ignored.
            if (!string.IsNullOrEmpty(((Button)sender).Text))
            {
                // The message is the user read message, a blank line, then the document location
                // formatted with the document's AppName.
                bool confirmed = await DisplayAlert(AppResources.ConfirmRead, ApplicationVariable.UserDocumentReadMessage + Environment.NewLine + Environment.NewLine + string.Format(AppResources.DocumentLocation, ViewModel.Document.AppName), AppResources.Yes, AppResources.No);

                if (confirmed)
                {
                    await ViewModel.ConfirmReadAsync();
                }
                // This runs whether or not the user confirmed; if ReadDateTime is then set, the
                // button is hidden and the checkmark is shown.
                SetupToolbar();
            }
        }

        private async void Favourite_Clicked(object sender, EventArgs e)
        {
            await ViewModel.InverseFavouriteAsync();
            // The rebuild makes the bookmark icon follow the toggled IsFavourite value.
            SetupToolbar();
        }

        private async void DownloadFileFromSite_Clicked(object sender, EventArgs e)
        {
            // The handler returns when no image source has been assigned to the button.
            if (ButtonDownloadFileFromSite.Source == null)
            {
                return;
            }

            DocumentDistributorDocument document = ViewModel.Document;

            if (document != null)
            {
                // Busy stays on for the whole download, which also blocks Back; it is reset after
                // the try/catch so both success and exceptions clear it.
                ViewModel.IsBusy = true;

                try
                {
                    // A download needs a data collector id plus either a form submission id or a
                    // one-to-many group id; without them the tap does nothing.
                    if (document.FileFromSiteDataCollectorId.HasValue == true)
                    {
                        if (document.FileFromSiteFormSubmissionId.HasValue || document.FileFromSiteOneToManySubmissionGroupId.HasValue)
                        {
                            if (ViewModel.SyncService.CanConnect)
                            {
                                // An empty DataCollectorName skips the download silently, with no
                                // alert.
                                if (!string.IsNullOrEmpty(DataCollectorName))
                                {
                                    string message = string.Format(AppResources.ThisRecordAvailableInDataCollector, DataCollectorName);

                                    if (await DisplayAlert(AppResources.DownloadConfirmation, message, AppResources.Confirm, AppResources.Cancel))
                                    {
                                        (bool wasDownloaded, string responseMessage) = await ViewModel.DownloadFileFromSiteSubmissionAsync();

                                        if (wasDownloaded == false)
                                        {
                                            // When the download fails, the response message from
                                            // the view model is shown, not the generic failure
                                            // text.
                                            await DisplayAlert(AppResources.DownloadFailed_Header, responseMessage, AppResources.OK);
                                        }
                                        else
                                        {
                                            DataCollectorSubmissionListPage dataCollectorTargetPage = new DataCollectorSubmissionListPage
                                            {
                                                BindingContext = new DataCollectorSubmissionListViewModel(ViewModel.Document.FileFromSiteDataCollectorId.Value, DataCollectorName)
                                            };

                                            // The target collector is recorded as the currently
                                            // open DataCollector app, and its list view model is
                                            // shared with the root view model.
                                            ViewModel.RootViewModel.CurrentOpenApp = new AppListItem
                                            {
                                                AppID = ViewModel.Document.FileFromSiteDataCollectorId.Value,
                                                AppType = AppType.DataCollector,
                                                AppName = DataCollectorName
                                            };

                                            ViewModel.RootViewModel.CurrentOpenAppViewModel = dataCollectorTargetPage.BindingContext as BaseViewModel;

                                            // Push this to the detail stack
                                            if (Application.Current.MainPage is FlyoutPage flyoutPage)
                                            {
                                                // Under a FlyoutPage, any modal is popped without
                                                // animation and the Detail is replaced by a new
                                                // NavigationPage wrapping the submission list.
                                                if (Navigation.ModalStack.Count > 0)
                                                {
                                                    await Navigation.PopModalAsync(animated: false);
                                                }

                                                flyoutPage.Detail = new NavigationPage(dataCollectorTargetPage);
                                            }
                                            else
                                            {
                                                if (Navigation.ModalStack.Count > 0)
                                                {
                                                    await Navigation.PopModalAsync(animated: false);
                                                }

                                                // Otherwise the main navigation is popped to root
                                                // before the list is pushed, so the list sits
                                                // directly above the root page.
                                                await Application.Current.MainPage.Navigation.PopToRootAsync(animated: false);
                                                await Application.Current.MainPage.Navigation.PushAsync(dataCollectorTargetPage);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                string messageNoConnectivity = AppResources.UnableToDownLoad_NoConnection;
                                await DisplayAlert(AppResources.NoConnection, messageNoConnectivity, AppResources.OK);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logging.LogException(ex);

                    // Any exception in the chain, including navigation, is logged and then
                    // reported with the generic download-failure text.
                    await DisplayAlert(AppResources.DownloadFailed_Header, AppResources.DownloadFailed_Message, AppResources.OK);
                }

                ViewModel.IsBusy = false;
            }
        }

        private void SetupToolbar()
        {
            // The body runs on the main thread because it changes UI controls. The lambda is async
            // so it can await the data collector name.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                // The green bookmark means favourite and the red one means not favourite.
                ImageButtonFavourite.Source = ViewModel.Document.IsFavourite ? "bookmark_green.png" : "bookmark_red.png";

                if (ViewModel.Document.ReadDateTime.HasValue)
                {
                    ButtonConfirmRead.Text = string.Empty;
                    ButtonConfirmRead.IsVisible = false;
                    ImageConfirmRead.Source = "checkmark_accessory_red.png";
                    ImageConfirmRead.IsVisible = true;
                }
                else
                {
                    ButtonConfirmRead.Text = AppResources.ConfirmRead;
                    ButtonConfirmRead.IsVisible = true;
                    ImageConfirmRead.Source = string.Empty;
                    ImageConfirmRead.IsVisible = false;
                }

                // When this flag is false, the download button's source and visibility are left as
                // they were.
                if (ViewModel.Document.CanDownloadFileFromSiteSubmission)
                {
                    // The fetched name only decides how the button looks; it is not copied into
                    // DataCollectorName.
                    string dataCollectorName = await ViewModel.GetDataCollectorName();

                    if (string.IsNullOrEmpty(dataCollectorName) == false)
                    {
                        ButtonDownloadFileFromSite.Source = "download.png";
                        ButtonDownloadFileFromSite.IsVisible = true;
                    }
                    else
                    {
                        ButtonDownloadFileFromSite.Source = string.Empty;
                    }
                }
            });
        }

        private async void Share_Clicked(object sender, EventArgs e)
        {
            // The path comes from the storage service, keyed by the current user name, the
            // document's AppID and the DocumentReferenceID.
            string filePath = ViewModel.StorageService.GetDocumentPath(ApplicationVariable.CurrentUserName, ViewModel.Document.AppID, ViewModel.DocumentReferenceID);
            // Characters that are invalid in file names are removed from the title and ".pdf" is
            // appended; for example "Q1/Q2 Report" becomes "Q1Q2 Report.pdf".
            string name = new string(ViewModel.Document.Title.Where(ch => !System.IO.Path.GetInvalidFileNameChars().Contains(ch)).ToArray()) + ".pdf";
            await Share.Default.RequestAsync(new ShareFileRequest
            {
                Title = name,
                File = new ShareFile(filePath)
            });
        }
    }
}
