/*
 * Shows a photo field with its text value and a camera icon, both visible only when photos are
 * held, and on tap offers an action sheet to take a photo, pick from the library or view the held
 * photos. New photos are read, converted to JPG, saved through the storage service and wrapped as
 * media stamped with the time and last known location, then appended to the value after
 * IsUpdateAllowed. Viewing opens a carousel page that reports whether anything changed. A
 * MaxPhotos validation limit blocks adding at the limit and trims extra picks.
 */
using MitaNex.Mobile.CustomEventArgs;
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Interfaces;
using MitaNex.Mobile.Models.Domain.Forms;
using MitaNex.Mobile.Resources.Translations;
using MitaNex.Mobile.ViewModels;
using MitaNex.Mobile.Views;

namespace MitaNex.Mobile.Controls.DataCollector;

public class PhotoFieldControl : BaseFieldControl
{
    #region Fields

    private readonly PhotoField _photoField;

    #endregion

    #region Construction

    public PhotoFieldControl(PhotoField photoField, DataCollectorSubmissionViewModel viewModel, bool readOnly, Action<string, string> openToolTipPDFAction)
        : base(photoField, viewModel, readOnly, openToolTipPDFAction)
    {
        _photoField = photoField;

        var valueLabel = new Label
        {
            LineBreakMode = LineBreakMode.WordWrap,
            Style = Application.Current.Resources[ValueLabelStyleName] as Style
        };

        valueLabel.SetBinding(Label.TextProperty, nameof(PhotoField.TextValue));
        valueLabel.SetBinding(IsVisibleProperty, nameof(PhotoField.HasValue));

        var cameraIcon = new Image { Source = Constants.Icons.Camera, IsVisible = false };
        cameraIcon.SetBinding(IsVisibleProperty, nameof(PhotoField.HasValue));

        var grid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition { Width = GridLength.Star },
                new ColumnDefinition { Width = 40 }
            },
            RowDefinitions =
            {
                new RowDefinition { Height = GridLength.Star },
                new RowDefinition { Height = GridLength.Star }
            }
        };

        grid.Add(CreateFieldLabel(photoField.FieldName, photoField.IsMandatory), 0, 0);
        grid.Add(CreateValueView(valueLabel), 0, 1);
        grid.Add(cameraIcon, 1, 0);
        // The icon spans both rows of the 40-unit right-hand column.
        Grid.SetRowSpan(cameraIcon, 2);

        // A read-only control is tappable only when there are photos to view.
        var recognisers = !ReadOnly || photoField.HasValue
            ? new[] { new TapGestureRecognizer { Command = new Command(async () => await OnTapped()) } }
            : Array.Empty<TapGestureRecognizer>();

        ConstructField(new View[] { grid }, recognisers, photoField);
    }

    #endregion

    #region Properties

    private int PhotoCount => _photoField.Value?.Count ?? 0;

    /// <summary>
    /// Without a MaxPhotos value there is no limit; e.g. MaxPhotos 5 with 5 photos held is at the
    /// maximum.
    /// </summary>
    private bool IsAtMaximum => _photoField.Validation?.MaxPhotos is int maxPhotos && PhotoCount >= maxPhotos;

    private bool ContinuousGPSEnabled => ViewModel.DataCollector?.ContinuousGPSEnabled == true;

    #endregion

    #region Tapping

    public async Task OnTapped()
    {
        if (IsBusy || !await UnfocusAllEntryControls())
        {
            return;
        }

        IsBusy = true;

        try
        {
            var choice = await ChooseAction();

            // The choice is matched against the translated button texts, so these branches rely on
            // ChooseAction returning exactly those strings; cancel or null matches none and does
            // nothing.
            if (choice == AppResources.PhotoFieldText)
            {
                await ShowPhotos();
            }
            else if (choice == AppResources.Photo_TakePhoto || choice == AppResources.Photo_ChooseLibrary)
            {
                await AddPhotos(choice == AppResources.Photo_TakePhoto);
            }
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
        }
        finally
        {
            // The view model's busy flag is cleared on every exit, not only after adding photos.
            ViewModel.IsBusy = false;
            IsBusy = false;
        }
    }

    private async Task<string> ChooseAction()
    {
        // Read-only skips the sheet: it goes straight to viewing when photos exist, otherwise does
        // nothing.
        if (ReadOnly)
        {
            return _photoField.HasValue ? AppResources.PhotoFieldText : null;
        }

        // At the limit only viewing remains, after an alert.
        if (IsAtMaximum)
        {
            await DisplayAlert(AppResources.Alert, AppResources.MaxPhotosReached, AppResources.OK);
            return _photoField.HasValue ? AppResources.PhotoFieldText : null;
        }

        var buttons = new List<string> { AppResources.Photo_TakePhoto };

        // The library option is offered unless the data collector hides it; a null data collector
        // still offers it.
        if (ViewModel.DataCollector?.HidePhotoLibrarySelection != true)
        {
            buttons.Add(AppResources.Photo_ChooseLibrary);
        }

        if (_photoField.HasValue)
        {
            buttons.Add(AppResources.PhotoFieldText);
        }

        return await DisplayActionSheet(AppResources.Photo_ChooseSource, AppResources.Cancel, null, buttons.ToArray());
    }

    private async Task ShowPhotos()
    {
        var page = new ImageCarouselPage(new ImageCarouselViewModel(_photoField), ViewModel, _photoField, ReadOnly)
        {
            Title = _photoField.FieldName
        };

        await Navigation.PushModalAsync(page);

        var changed = await page.GetFieldValue();

        if (Navigation.ModalStack.Count > 0)
        {
            await Navigation.PopModalAsync();
        }

        // The change event and draft save happen only when the carousel page reports a change.
        if (changed)
        {
            OnFieldValueChanged(new FieldValueChangedEventArgs(_photoField.DataCollectorField.DataCollectorFieldReferenceID, _photoField));
            await ViewModel.PersistDraftSubmission(_photoField);
        }
    }

    private async Task AddPhotos(bool capture)
    {
        // Location is listened for only when permission is granted, so the saved photos can carry
        // coordinates.
        if (await Permissions.RequestAsync<Permissions.LocationWhenInUse>() == PermissionStatus.Granted)
        {
            await EnsurePageIsListeningGeoLocationAsync(ContinuousGPSEnabled);
        }

        ViewModel.IsBusy = false;

        var files = await PickFiles(capture);

        // Extra picks past the limit are dropped; e.g. MaxPhotos 5 with 3 held and 4 picked keeps
        // the first 2 and shows an alert. Math.Max stops a negative count if more than the limit
        // is already held.
        if (_photoField.Validation?.MaxPhotos is int maxPhotos && PhotoCount + files.Count > maxPhotos)
        {
            files = files.Take(Math.Max(0, maxPhotos - PhotoCount)).ToList();
            await DisplayAlert(AppResources.Alert, AppResources.MaxPhotosReached, AppResources.OK);
        }

        var added = new List<DataCollectorMedia>();

        foreach (var file in files)
        {
            // A photo that fails to save yields null and is skipped, so the others are still
            // added.
            var media = await SavePhoto(file);

            if (media != null)
            {
                added.Add(media);
            }
        }

        // Listening stops after adding unless continuous GPS is on, in which case it is kept.
        if (!ContinuousGPSEnabled)
        {
            StopListeningGeoLocation();
        }

        if (added.Count == 0)
        {
            return;
        }

        // A new list is built so IsUpdateAllowed sees the candidate value before the field is
        // changed.
        var newValue = (_photoField.Value ?? new List<DataCollectorMedia>()).Concat(added).ToList();

        if (await IsUpdateAllowed(newValue))
        {
            _photoField.Value = newValue;
            _photoField.AssignSortOrders();
            OnFieldValueChanged(new FieldValueChangedEventArgs(_photoField.DataCollectorField.DataCollectorFieldReferenceID, _photoField));
            await ViewModel.PersistDraftSubmission(_photoField);

            if (_photoField.IsMandatoryRequirementMatched())
            {
                MoveToNextControl();
            }
        }
    }

    /// <summary>
    /// Returns an empty list rather than null for no camera, a null capture or any exception, so
    /// AddPhotos can count and trim it.
    /// </summary>
    private async Task<List<FileResult>> PickFiles(bool capture)
    {
        try
        {
            if (!capture)
            {
                LocalDiagnostics.LogEvent("Choose photos from gallery");
                return await DependencyService.Get<IPhotoService>().PickPhotos();
            }

            if (!MediaPicker.Default.IsCaptureSupported)
            {
                LocalDiagnostics.LogEvent("No camera");
                await DisplayAlert(AppResources.Photo_NoCamera, AppResources.Photo_NoCameraAvailable, AppResources.OK);
                return new List<FileResult>();
            }

            LocalDiagnostics.LogEvent("Take photo");
            var photo = await MediaPicker.Default.CapturePhotoAsync();
            return photo == null ? new List<FileResult>() : new List<FileResult> { photo };
        }
        catch (Exception ex)
        {
            Logging.LogException(ex, "Add photo");
            await DisplayAlert(AppResources.Error, capture ? AppResources.ImageFromCameraFailed : AppResources.ImageFromLibraryFailed, AppResources.OK);
            return new List<FileResult>();
        }
    }

    private async Task<DataCollectorMedia> SavePhoto(FileResult file)
    {
        try
        {
            byte[] content;

            using (var stream = await file.OpenReadAsync())
            using (var memoryStream = new MemoryStream())
            {
                await stream.CopyToAsync(memoryStream);
                content = memoryStream.ToArray();
            }

            var storageService = DependencyService.Get<IStorageService>();
            var mediaReferenceID = Guid.NewGuid().ToString();
            // The file is named by a new GUID under the current user and submission, and UniqueKey
            // joins the submission ID and that GUID with an underscore.
            var filename = storageService.SaveMedia(ApplicationVariable.CurrentUserName, _photoField.SubmissionReferenceId, mediaReferenceID, "jpg", storageService.ConvertMediaToJPG(content));
            var location = LastKnownLocation;

            return new DataCollectorMedia
            {
                Filename = filename,
                CreatedTimeStamp = DateTimeHelper.NowCorrected(),
                UniqueKey = $"{_photoField.SubmissionReferenceId}_{mediaReferenceID}",
                Latitude = location != null ? LocationHelper.ConvertLatLongDouble(location.Latitude) : 0,
                Longitude = location != null ? LocationHelper.ConvertLatLongDouble(location.Longitude) : 0
            };
        }
        catch (Exception ex)
        {
            Logging.LogException(ex, "Save photo");
            return null;
        }
    }

    #endregion

    public override async Task ClearValue(bool forceIfReadonly = false)
    {
        if ((!ReadOnly || forceIfReadonly) && _photoField.HasValue)
        {
            // Clearing raises no field-value change event.
            _photoField.ClearValue();
            await ViewModel.PersistDraftSubmission(_photoField);
        }
    }

    public override void Dispose()
    {
        base.Dispose();
        Children.Clear();
    }
}
