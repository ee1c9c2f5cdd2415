/*
 * Shows the photos of one photo form field in a full-size slide view and a thumbnail strip, and
 * lets the user comment on, edit, delete or email them. The constructor binds both controls to the
 * view model's Images collection, so one index addresses the same photo in each. View model events
 * for thumbnail selection and comment requests are handled only while the page is visible. Each
 * comment, delete or edit marks the field dirty, brings the field's values in line with the
 * carousel and saves a draft through the submission view model. A caller awaits the task from
 * GetFieldValue, which completes with the dirty flag when the user goes back or deletes the last
 * photo.
 */
using MitaNex.Mobile.CustomEventArgs;
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Models.Database;
using MitaNex.Mobile.Models.Domain.Forms;
using MitaNex.Mobile.Resources.Translations;
using MitaNex.Mobile.ViewModels;
using Microsoft.Maui.Controls.Xaml;
using Mopups.Pages;
using Mopups.Services;
using System.Linq;

namespace MitaNex.Mobile.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ImageCarouselPage : ContentPage
{
    readonly PhotoField _field;
    readonly bool _readOnly;
    /// <summary>
    /// Blocks a second delete or edit from starting while the first is still awaiting a dialog or
    /// page.
    /// </summary>
    bool _isBusy;
    /// <summary>
    /// Nulled right after it is completed, so a later back press or delete does not call SetResult
    /// on a finished task.
    /// </summary>
    private TaskCompletionSource<bool> _taskCompletionSource;
    private readonly DataCollectorSubmissionViewModel _submissionViewModel;
    public ImageCarouselViewModel ViewModel => BindingContext as ImageCarouselViewModel;

    public ImageCarouselPage(ImageCarouselViewModel viewModel, DataCollectorSubmissionViewModel submissionViewModel, PhotoField field, bool readOnly)
    {
        InitializeComponent();

        this.BindingContext = viewModel;
        // Both controls share one collection, which is why the handlers below can use
        // slideView.CurrentIndex for the thumbnails and for Images alike.
        this.slideView.ItemsSource = ViewModel.Images;
        this.thumbnailScrollView.ItemsSource = ViewModel.Images;
        this._field = field;
        this._submissionViewModel = submissionViewModel;
        this.TitleLabel.Text = field.Title;
        this._readOnly = readOnly;

        // In read-only mode only the edit and delete items are hidden; email stays, and the
        // comment popup gets the same flag.
        if (readOnly)
        {
            EditToolbarItem.IsVisible = false;
            DeleteToolbarItem.IsVisible = false;
        }

        EmailToolbarItem.Source = "email.png";

        if (!Microsoft.Maui.ApplicationModel.Communication.Email.Default.IsComposeSupported)
        {
            EmailToolbarItem.IsVisible = false;
        }

        // On iOS ensure that the ScrollView is centered when there are not enough thumbnails to fill the ScrollView. 
        // This is because the ScrollOrientation cannot be both Horizontal and centered on iOS. This is in contract
        // to Android where you can use both ScrollOrientation.Horizontal and LayoutOptions.Center together.
        // See https://docs.microsoft.com/en-us/dotnet/api/xamarin.forms.scrollview.orientation?view=net-6.0
        if (DeviceInfo.Current.Platform == DevicePlatform.iOS)
        {
            // Display width is in pixels, and dividing by density gives device-independent units;
            // for example, 1170 px at density 3 gives a width of 390.
            double width = DeviceDisplay.Current.MainDisplayInfo.Width / DeviceDisplay.Current.MainDisplayInfo.Density;
            thumbnailScrollView.WidthRequest= width;
        }

    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Clearing the flag each time the page appears makes the toolbar actions usable again.
        _isBusy = false;
        
        // These handlers are removed in OnDisappearing, so repeated appear cycles do not attach
        // them twice.
        ViewModel.OnSelectImage += ViewModel_OnSelectImage;
        ViewModel.OnAddCommentToImage += ViewModel_OnAddCommentToImage;
        LocalDiagnostics.LogEvent($"Opening Image Carousel page - SubmissionReferenceId: {ViewModel?.SubmissionReferenceId}");
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        ViewModel.OnSelectImage -= ViewModel_OnSelectImage;
        ViewModel.OnAddCommentToImage -= ViewModel_OnAddCommentToImage;
    }

    /// <summary>
    /// Waits for the popup's CommentUpdated result, and only if it succeeds copies the comment into
    /// the field value, the matching database media record and the carousel item before saving a
    /// draft. Any exception is logged and not rethrown.
    /// </summary>
    private async void ViewModel_OnAddCommentToImage(object source, CarouselImageEventArgs e)
    {
        try
        {
            AddCommentPopupPage page = new AddCommentPopupPage(_readOnly)
            {
                CloseWhenBackgroundIsClicked = false,
                BindingContext = e.Image
            };
            await Mopups.Services.MopupService.Instance.PushAsync(page);

            bool isSuccessful = await page.CommentUpdated();

            if (isSuccessful)
            {
                this._field.IsDirty = true;
                this._field.Value.First(f => f.Filename == e.Image.Filename).Comments = e.Image.Comment;
                this._field.Value.First(f => f.Filename == e.Image.Filename).RequiresMetadataSync = true;

                // append RequiresMetadataSync flag
                var dbMedia = this._field.DataCollectorSubmissionMedia.FirstOrDefault(f => f.FileName == e.Image.Filename);
                if (dbMedia != null)
                {
                    dbMedia.Comments = e.Image.Comment;
                    dbMedia.MetadataUpdateSyncStatus = 1; //pending
                }

                this.ViewModel.Images.First(f => f.Filename == e.Image.Filename).Comment = e.Image.Comment;

                await this._submissionViewModel.PersistDraftSubmission(this._field);
            }
            // The popup is closed whether or not the comment was saved.
            await Mopups.Services.MopupService.Instance.PopAsync();
        }
        catch (Exception ex)
        {
            Logging.LogException(ex, "Add comment to image");
        }
    }

    private void ViewModel_OnSelectImage(object source, ImageSelectionEventArgs e)
    {
        try
        {
            // A thumbnail index maps directly to a slide index because both views use the same
            // Images list.
            slideView.CurrentIndex = e.Index;
        }
        catch (Exception ex)
        {
            Logging.LogException(ex, "Select image from thumbnail");
        }
    }

    /// <summary>
    /// Each call replaces any pending source, so only the most recent caller's task gets completed.
    /// </summary>
    public Task<bool> GetFieldValue()
    {
        _taskCompletionSource = new TaskCompletionSource<bool>();
        return _taskCompletionSource.Task;
    }

    private void ToolbarItem_BackClicked(object sender, EventArgs e)
    {
        if (_taskCompletionSource != null)
        {
            _taskCompletionSource.SetResult(_field.IsDirty);
            _taskCompletionSource = null;
        }
    }

    private async void ToolbarItem_DeleteClicked(object sender, EventArgs e)
    {
        // Delete does nothing while another action is running or when there are no photos.
        if (!_isBusy && ViewModel.Images.Any())
        {
            _isBusy = true;

            if (await DisplayAlert(AppResources.Photo_Delete, AppResources.Photo_DeleteSure, AppResources.Yes, AppResources.No))
            {
                try
                {
                    thumbnailScrollView.RemoveAt(slideView.CurrentIndex);
                    ViewModel.Images.RemoveAt(slideView.CurrentIndex);

                    _field.IsDirty = true;
                    // Keeps only the field values whose filename is still in Images; for example,
                    // deleting b from [a, b, c] leaves the entries for a and c.
                    _field.Value = _field.Value.Where(p => ViewModel.Images.Select(i => i.Filename).Contains(p.Filename)).ToList();

                    await this._submissionViewModel.PersistDraftSubmission(this._field);

                    //Check if last image was deleted
                    if (!ViewModel.Images.Any())
                    {
                        // Once the last photo is gone, the caller's task completes so it can leave
                        // the page.
                        _taskCompletionSource?.SetResult(_field.IsDirty);
                        _taskCompletionSource = null;
                    }
                }
                catch (Exception ex)
                {
                    Logging.LogException(ex, "Delete from slideView");
                }
            }
            // Cleared even when the user declines the confirmation.
            _isBusy = false;
        }
    }

    private async void ToolbarItem_EditClicked(object sender, EventArgs e)
    {
        if (_isBusy || !ViewModel.Images.Any())
        {
            return;
        }

        _isBusy = true;
        ImageCarouselItem selectedImage = ViewModel.Images.ElementAt(slideView.CurrentIndex);

        // True when the field already holds at least MaxPhotos photos. A missing list counts as 0
        // and a missing limit as unlimited, so 5 photos with MaxPhotos 5 passes false to
        // EditImagePage.
        bool hideLimit = (this._field?.Value?.Count ?? 0) >= (this._field?.Validation?.MaxPhotos ?? int.MaxValue);
        var page = new EditImagePage(!hideLimit)
        {
            BindingContext = selectedImage,
            OriginalImage = _field.Value.Where(m => m.Filename == selectedImage.Filename).FirstOrDefault()
        };

        await Navigation.PushModalAsync(page);

        // Gives whether the original should be replaced and the new media, which is null when the
        // edit produced nothing and leaves the carousel unchanged.
        var (deleteOriginal, media) = await page.GetFieldValue();

        // The modal is popped only if one is still on the stack.
        if (Navigation.ModalStack.Count > 0)
        {
            await Navigation.PopModalAsync();
        }

        if (media != null)
        {
            // Update the i.SortOrder (before saving) to avoid SortOrder conflicts
            // when adding a new image to a collector.
            this._field.AssignSortOrders();

            int selectedIndex = slideView.CurrentIndex;
            string comment = null;

            try
            {
                if (deleteOriginal)
                {
                    // The original's comment is carried over to the replacement image.
                    comment = ViewModel.Images[selectedIndex].Comment;
                    ViewModel.Images.RemoveAt(selectedIndex);
                    thumbnailScrollView.RemoveAt(selectedIndex);

                    _field.Value = _field.Value.Where(p => ViewModel.Images.Select(i => i.Filename).Contains(p.Filename)).ToList();

                    await this._submissionViewModel.PersistDraftSubmission(this._field);
                }
            }
            catch (Exception ex)
            {
                Logging.LogException(ex, "Delete original from slideView");
            }
            
            ImageCarouselItem image;
            // The new image goes right after the original, or takes its place if the original was
            // deleted; for example, at index 2 a kept original gives newIndex 3 and SortOrder 4,
            // and a deleted one gives newIndex 2 and SortOrder 3.
            int newIndex = selectedIndex + (!deleteOriginal ? 1 : 0);
            media.SortOrder = newIndex + 1;
            // Stays null when the original was kept, so a new copy starts with no comment.
            media.Comments = comment;

            image = new ImageCarouselItem
            {
                Filename = media.Filename,
                SubmissionReferenceId = _field.SubmissionReferenceId,
                Comment = comment
            };

            ViewModel.Images.Insert(newIndex, image);
            // The media is added at the end of the field's value list even though the carousel
            // inserts it at newIndex.
            _field.Value = _field.Value.Append(media).ToList();
            _field.AssignSortOrders(newIndex + 1);
            _field.IsDirty = true;

            thumbnailScrollView.AddAt(newIndex, image);

            // Leaves the slide on the original position, which now shows the new image if the
            // original was replaced.
            slideView.CurrentIndex = selectedIndex;
            await this._submissionViewModel.PersistDraftSubmission(this._field);
        }

        slideView.IsVisible = true;
        // Assigning the collection again makes the slide view pick up the inserted and removed
        // items.
        slideView.ItemsSource = ViewModel.Images;
        _isBusy = false;
    }

    private async void ToolbarItem_EmailClicked(object sender, EventArgs e)
    {
        // Emails the photo at the current slide.
        await ViewModel.EmailPhoto(slideView.CurrentIndex);
    }

    protected override bool OnBackButtonPressed()
    {
        // Back first closes an open popup; otherwise it completes the field task, and returning
        // true stops the system from handling back itself.
        if (MopupService.Instance.PopupStack.Count > 0)
        {
            MopupService.Instance.PopAsync();
            return true;
        }

        ToolbarItem_BackClicked(this, EventArgs.Empty);
        return true;
    }

    /// <summary>
    /// Detaches the view model handlers and releases both controls, which leaves slideView and
    /// thumbnailScrollView null, so the page should not be used after this.
    /// </summary>
    public void Dispose()
    {
        ViewModel.OnSelectImage -= ViewModel_OnSelectImage;
        ViewModel.OnAddCommentToImage -= ViewModel_OnAddCommentToImage;

        if (slideView != null)
        {
            this.slideView.ItemsSource = null;
            this.slideView = null;
        }

        if (thumbnailScrollView != null)
        {
            this.thumbnailScrollView.ItemsSource = null;
            this.thumbnailScrollView = null;
        }
    }
}
