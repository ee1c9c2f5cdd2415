/*
 * Shows an image in the Syncfusion image editor and reports the outcome to a caller awaiting the
 * task from GetFieldValue. Cancel, Save, Save-as-new and hardware Back complete that task only
 * when a source exists, then clear it. Each result is a flag plus the edited media or null. The
 * save handlers set IsSaving, call the editor's Save and poll until ImageSaving has stored the
 * image as new media and cleared the flag.
 */
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Interfaces;
using MitaNex.Mobile.Models.Domain.Forms;
using MitaNex.Mobile.Resources.Translations;
using MitaNex.Mobile.ViewModels;
using Syncfusion.Maui.ImageEditor;
using System.ComponentModel;

namespace MitaNex.Mobile.Views;

public partial class EditImagePage : ContentPage
{
    /// <summary>
    /// Created by GetFieldValue and nulled right after completion, so each handler's null check
    /// stops a second SetResult on the same task.
    /// </summary>
    private TaskCompletionSource<(bool, DataCollectorMedia)> _taskCompletionSource = null;

    /// <summary>
    /// The save handlers set this and ImageEditor_ImageSaving clears it; their wait loops keep
    /// running until it is cleared.
    /// </summary>
    private bool IsSaving;
    private readonly IStorageService _storageService;
    /// <summary>
    /// Id of the annotation currently selected in the editor, or null after it is unselected.
    /// </summary>
    private object currentAnnotationId;

    private ImageCarouselItem ViewModel => BindingContext as ImageCarouselItem;
    public DataCollectorMedia OriginalImage { get; set; }
    private DataCollectorMedia EditedImage { get; set; }

    /// <summary>
    /// Passing false hides the Save-as-new toolbar button, leaving only overwrite, cancel and back
    /// as ways out.
    /// </summary>
    public EditImagePage(bool canAddMoreImages)
    {
        InitializeComponent();

        if (!canAddMoreImages)
        {
            ToolbarSaveAsNewButton.IsVisible = false;
        }

        _storageService = DependencyService.Get<IStorageService>();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        LocalDiagnostics.LogEvent($"Opening Image Editor page - SubmissionReferenceId: {ViewModel?.SubmissionReferenceId}");

        // Attached on every appearance and detached in OnDisappearing, so showing the page again
        // does not stack duplicate handlers.
        imageEditor.SavePickerOpening += ImageEditor_SavePickerOpening;
        imageEditor.ImageSaving += ImageEditor_ImageSaving;
        imageEditor.AnnotationUnselected += ImageEditor_AnnotationUnselected;
        imageEditor.AnnotationSelected += ImageEditor_AnnotationSelected;
        imageEditor.ToolbarItemSelected += ImageEditor_ToolbarItemSelected;
    }

    private void ImageEditor_AnnotationUnselected(object sender, AnnotationUnselectedEventArgs e)
    {
        currentAnnotationId = null;
    }

    private void ImageEditor_ToolbarItemSelected(object sender, ToolbarItemSelectedEventArgs e)
    {
        try
        {
            // When the editor's Back toolbar item is chosen while an annotation was selected, that
            // annotation is selected again.
            if (e.ToolbarItem.Name == "Back" && currentAnnotationId != null)
            {
                imageEditor?.SelectAnnotation(currentAnnotationId);
            }
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
        }
    }

    private void ImageEditor_AnnotationSelected(object sender, AnnotationSelectedEventArgs e)
    {
        currentAnnotationId = e.AnnotationSettings.Id;
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        imageEditor.SavePickerOpening -= ImageEditor_SavePickerOpening;
        imageEditor.ImageSaving -= ImageEditor_ImageSaving;
        imageEditor.AnnotationUnselected -= ImageEditor_AnnotationUnselected;
        imageEditor.AnnotationSelected -= ImageEditor_AnnotationSelected;
        imageEditor.ToolbarItemSelected -= ImageEditor_ToolbarItemSelected;
    }

    private void ToolbarItem_CancelClicked(object sender, EventArgs e)
    {
        if (_taskCompletionSource != null)
        {
            imageEditor.IsVisible = false; // Inverted so page stays open longer for animation
            _taskCompletionSource.SetResult((false, null));
            _taskCompletionSource = null;
        }
    }

    private async void ToolbarItem_SaveClicked(object sender, EventArgs e)
    {
        // Answering No leaves the page open and the caller's task still pending.
        if (await DisplayAlert(AppResources.ImageEdit_Overwrite, AppResources.ImageEdit_OverwriteConfirm, AppResources.Yes, AppResources.No))
        {
            LocalDiagnostics.LogEvent("Saving Image Edit");

            _storageService.DeleteSyncfusionTempFiles();

            IsSaving = true; // Reset to false in the image saving event
            imageEditor.Save();

            // Save raises ImageSaving, which sets EditedImage; this checks every 25 ms until that
            // handler clears IsSaving.
            while (IsSaving)
            {
                await Task.Delay(25);
            }

            if (_taskCompletionSource != null)
            {
                imageEditor.IsVisible = false; // Inverted so page stays open longer for animation
                // True marks the overwrite path; Save-as-new returns an image with false, while
                // cancel and back return false with null.
                _taskCompletionSource.SetResult((true, EditedImage));
                _taskCompletionSource = null;
            }
        }
    }

    private async void ToolbarItem_SaveAsNewClicked(object sender, EventArgs e)
    {
        LocalDiagnostics.LogEvent("Saving Image Edit as New");

        // Same flow as the overwrite save but without a confirmation prompt.
        IsSaving = true; // Reset to false in the image saving event
        _storageService.DeleteSyncfusionTempFiles();
        imageEditor.Save();

        while (IsSaving)
        {
            await Task.Delay(25);
        }

        if (_taskCompletionSource != null)
        {
            imageEditor.IsVisible = false; // Inverted so page stays open longer for animation
            _taskCompletionSource.SetResult((false, EditedImage));
            _taskCompletionSource = null;
        }
    }

    private void ImageEditor_SavePickerOpening(object sender, CancelEventArgs e)
    {
        // Cancels the default Syncfusion file export dialog
        e.Cancel = true;

        LocalDiagnostics.LogEvent($"ImageEditor_SavePickerOpening");
    }

    private void ImageEditor_ImageSaving(object sender, ImageSavingEventArgs e)
    {
        LocalDiagnostics.LogEvent($"ImageEditor_ImageSaving");

        string newFilename;
        // The GUID names the stored file and builds the unique key, for example submission "S1"
        // gives "S1_" followed by the GUID.
        var newUid = Guid.NewGuid().ToString();

        var stream = e.ImageStream;
        using (var memoryStream = new MemoryStream())
        {
            stream.CopyTo(memoryStream);
            var bytes = memoryStream.ToArray();
            // The JPEG bytes are stored under the current user, submission and GUID; the filename
            // SaveMedia returns goes on the new record.
            var jpgBytes = _storageService.ConvertMediaToJPG(bytes);
            newFilename = _storageService.SaveMedia(ApplicationVariable.CurrentUserName, ViewModel.SubmissionReferenceId, newUid, "png", jpgBytes); // Actually a jpg file
        }

        // The new record copies the original's coordinates but gets the current corrected time as
        // its timestamp.
        var newUniqueKey = $"{ViewModel.SubmissionReferenceId}_{newUid}";

        // Save temporarily, allow cancelling in modal
        EditedImage = new DataCollectorMedia
        {
            Filename = newFilename,
            CreatedTimeStamp = DateTimeHelper.NowCorrected(),
            UniqueKey = newUniqueKey,
            Latitude = OriginalImage.Latitude,
            Longitude = OriginalImage.Longitude
        };

        // Cleared last so the polling save handler reads EditedImage only after it is assigned.
        IsSaving = false;
    }

    public Task<(bool, DataCollectorMedia)> GetFieldValue()
    {
        // Must be called before the buttons can report anything; without it, cancel does nothing
        // and saves store the file but return nothing.
        _taskCompletionSource = new TaskCompletionSource<(bool, DataCollectorMedia)>();
        return _taskCompletionSource.Task;
    }

    protected override bool OnBackButtonPressed()
    {
        imageEditor.IsVisible = false; // Inverted so page stays open longer for animation
        // With a waiting caller the press is consumed and the task completes with false and null;
        // otherwise default back handling runs.
        if (_taskCompletionSource != null)
        {
            _taskCompletionSource.SetResult((false, null));
            _taskCompletionSource = null;
            return true;
        }
        base.OnBackButtonPressed();
        return false;
    }
}
