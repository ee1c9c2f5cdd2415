/*
 * A data-collection form field that holds one video. The constructor builds a grid with the field
 * label, a bound value label and a video icon shown only when the field has a value, then passes
 * it to ConstructField with a tap recogniser. Tapping a filled field opens VideoPage; if the page
 * reports deletion, the stored file is removed, the value cleared and the draft persisted. Tapping
 * an empty field asks for location permission, records a video with the camera, saves it through
 * IStorageService and stores the resulting media record. Each value change raises
 * FieldValueChanged before the draft submission is persisted.
 */
using MitaNex.Mobile.CustomEventArgs;
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Interfaces;
using MitaNex.Mobile.Models.Domain.Forms;
using MitaNex.Mobile.Resources.Translations;
using MitaNex.Mobile.ViewModels;
using MitaNex.Mobile.Views;
using System;
using System.Threading.Tasks;

namespace MitaNex.Mobile.Controls.DataCollector
{
    public class VideoFieldControl : BaseFieldControl
    {
        /// <summary>
        /// Typed reference to the same field object passed to the base constructor.
        /// </summary>
        private VideoField _videoField;

        public Label FieldValueLabel { get; private set; }

        public VideoFieldControl(VideoField videoField, DataCollectorSubmissionViewModel viewModel, bool readOnly, Action<string, string> openToolTipPDFAction) : base(videoField, viewModel, readOnly, openToolTipPDFAction)
        {
            _videoField = videoField;

            FieldValueLabel = new Label() { LineBreakMode = LineBreakMode.WordWrap };
            FieldValueLabel.Style = Application.Current.Resources[ValueLabelStyleName] as Style;

            var valueButtonImage = new Image() { Source = Constants.Icons.Video, IsVisible = false };
            // The bindings name VideoField properties, so they resolve against whatever
            // BindingContext the base control sets.
            valueButtonImage.SetBinding(IsVisibleProperty, nameof(VideoField.HasValue));
            FieldValueLabel.SetBinding(Label.TextProperty, nameof(VideoField.TextValue));
            FieldValueLabel.SetBinding(IsVisibleProperty, nameof(VideoField.HasValue));

            Grid grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            // A fixed 40-unit column holds the icon, which spans both rows beside the label and
            // value.
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = 40 });
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Star });

            // Grid.Add takes column then row: label in row 0, value in row 1.
            grid.Add(CreateFieldLabel(_videoField.FieldName, _videoField.IsMandatory), 0, 0);
            grid.Add(CreateValueView(FieldValueLabel), 0, 1);
            grid.Add(valueButtonImage, 1, 0);
            grid.SetRowSpan(valueButtonImage, 2);

            View[] views = new[] { grid };
            ConstructField(views, CreateFieldTapGestureRecogniser(ReadOnly), videoField);
        }

        public override async Task ClearValue(bool forceIfReadonly = false)
        {
            // A read-only field is cleared only when forceIfReadonly is true.
            if (!ReadOnly || forceIfReadonly)
            {
                // Only a field that has a value is cleared and persisted.
                if (_videoField.HasValue)
                {
                    _videoField.Value = null;
                    await ViewModel.PersistDraftSubmission(_videoField);
                }
            }
        }

        private TapGestureRecognizer[] CreateFieldTapGestureRecogniser(bool readOnly)
        {
            // An empty read-only field gets no recogniser, so tapping it does nothing. A filled
            // read-only field can still be opened to view the video.
            TapGestureRecognizer[] recognizers = new TapGestureRecognizer[0];
            if (!readOnly || _videoField.HasValue)
            {
                recognizers = new[] { new TapGestureRecognizer() { Command = new Command(async () => await OnTapped()) } };
            }
            return recognizers;
        }

        public async Task OnTapped()
        {
            bool busy;
            if (_videoField.HasValue)
            {
                VideoPage videoPage = new VideoPage(_videoField);
                await Navigation.PushModalAsync(videoPage);
                // Waits until the page reports its result; true means the user asked to delete the
                // video.
                var userRequestedVideoDeletion = await videoPage.GetPageResult();
                // The pop is guarded because the modal stack may already be empty by the time the
                // result arrives.
                if (Navigation.ModalStack.Count > 0)
                {
                    await Navigation.PopModalAsync();
                }
                if (userRequestedVideoDeletion)
                {
                    // Removes the file from this user's media path for the submission before the
                    // value is dropped.
                    if (_videoField.Value.Filename is not null)
                    {
                        var storageService = DependencyService.Get<IStorageService>();
                        storageService.DeleteFile(storageService.GetMediaPath(ApplicationVariable.CurrentUserName, _videoField.SubmissionReferenceId, _videoField.Value.Filename));
                    }
                    _videoField.Value = null;
                    _videoField.IsDirty = true;

                    OnFieldValueChanged(new FieldValueChangedEventArgs(_videoField.DataCollectorField.DataCollectorFieldReferenceID, _videoField));
                    await ViewModel.PersistDraftSubmission(_videoField);
                }
            }
            else
            {
                // The flag means "may proceed": it is true only if the control is not already
                // busy, and then only if UnfocusAllEntryControls returns true.
                busy = !IsBusy;
                if (busy)
                {
                    busy = await UnfocusAllEntryControls();
                }
                if (busy)
                {
                    IsBusy = true;
                    // Location permission is required before capture because the media record
                    // stores coordinates. Refusal shows an alert and captures nothing.
                    var permission = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                    if (permission == PermissionStatus.Granted)
                    {
                        ViewModel.IsBusy = true;
                        // The view model's busy indicator stays on while geolocation listening
                        // starts.
                        await EnsurePageIsListeningGeoLocationAsync(false);
                        ViewModel.IsBusy = false;
                        DataCollectorMedia media = await CaptureVideo();
                        if (media != null)
                        {
                            // The captured media is stored only if IsUpdateAllowed returns true.
                            if (await IsUpdateAllowed(media))
                            {
                                _videoField.Value = media;
                                _videoField.IsDirty = true;

                                OnFieldValueChanged(new FieldValueChangedEventArgs(_videoField.DataCollectorField.DataCollectorFieldReferenceID, _videoField));
                                await ViewModel.PersistDraftSubmission(_videoField);
                            }
                        }
                    }
                    else
                    {
                        await DisplayAlert(AppResources.Alert, AppResources.LocationPermissionsNotGranted, AppResources.OK);
                        LocalDiagnostics.LogEvent("Location permissions not granted.");
                    }
                    // Listening stops and IsBusy clears whether or not permission was granted or a
                    // video was captured.
                    StopListeningGeoLocation();
                    IsBusy = false;
                }
                // In this branch the field started empty, so focus moves on only when a capture
                // just filled it.
                if (_videoField.HasValue)
                {
                    MoveToNextControl();
                }
            }
        }

        private async Task<DataCollectorMedia> CaptureVideo()
        {
            DataCollectorMedia media = null;
            // IsBusy is cleared before the camera opens; OnTapped clears it again when capture
            // ends.
            IsBusy = false;
            LocalDiagnostics.LogEvent("Take Video");
            try
            {
                if (!MediaPicker.Default.IsCaptureSupported)
                {
                    LocalDiagnostics.LogEvent("No camera");
                    await DisplayAlert(AppResources.Photo_NoCamera, AppResources.Photo_NoCameraAvailable, AppResources.OK);
                    return media;
                }
                FileResult video = await MediaPicker.Default.CaptureVideoAsync();
                Location imageLocation;
                // With no known location, the media is tagged with latitude and longitude 0, 0.
                if (LastKnownLocation == null)
                {
                    imageLocation = new Location(0, 0);
                }
                else
                {
                    imageLocation = new Location(LastKnownLocation.Latitude, LastKnownLocation.Longitude);
                }
                if (video != null)
                {
                    ViewModel.IsBusy = true;
                    string filePath = video.FullPath;
                    LocalDiagnostics.LogEvent("Video captured");
                    // The whole video is read into memory before it is saved.
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        LocalDiagnostics.LogEvent("Adding video file to storage");
                        using (Stream stream = await video.OpenReadAsync())
                        {
                            await stream.CopyToAsync(memoryStream);
                        }
                        byte[] videoBytes = memoryStream.ToArray();
                        string videoGuid = Guid.NewGuid().ToString();
                        // Arguments: user name, submission reference, the new GUID, the
                        // lower-cased text after the last dot of the captured path (e.g.
                        // "clip.MP4" gives "mp4"), the bytes, and whether the platform is Android.
                        string filename = await DependencyService.Get<IStorageService>().SaveVideoMediaAsync(
                            ApplicationVariable.CurrentUserName,
                            ViewModel.SubmissionReference,
                            videoGuid,
                            filePath.Substring(filePath.LastIndexOf(".") + 1).ToLower(),
                            videoBytes,
                            DeviceInfo.Platform == DevicePlatform.Android);
                        LocalDiagnostics.LogEvent("Video file added to storage");
                        media = new DataCollectorMedia()
                        {
                            CreatedTimeStamp = DateTimeHelper.NowCorrected(),
                            Filename = filename,
                            UniqueKey = ViewModel.SubmissionReference + "_" + videoGuid,
                            Latitude = LocationHelper.ConvertLatLongDouble(imageLocation.Latitude),
                            Longitude = LocationHelper.ConvertLatLongDouble(imageLocation.Longitude)
                        };
                        LocalDiagnostics.LogEvent("Video Media instance added");
                    }
                    // The captured file is deleted once its bytes are stored. A failed delete is
                    // only logged, so the capture still succeeds.
                    try
                    {
                        File.Delete(filePath);
                    }
                    catch (Exception ex)
                    {
                        Logging.LogException(ex);
                    }
                    ViewModel.IsBusy = false;
                }
                else
                {
                    LocalDiagnostics.LogEvent("Video capture cancelled");
                }
            }
            catch (Exception ex)
            {
                // Any failure during capture or saving is logged, clears the busy flag and shows
                // an alert; media stays null, so OnTapped stores nothing.
                Logging.LogException(ex, "Add Video(1)");
                ViewModel.IsBusy = false;
                await DisplayAlert(AppResources.Error, AppResources.ImageFromCameraFailed, AppResources.OK);
            }
            return media;
        }

        public override void Dispose()
        {
            base.Dispose();
            // Child views are cleared after base disposal.
            Children.Clear();
        }
    }
}
