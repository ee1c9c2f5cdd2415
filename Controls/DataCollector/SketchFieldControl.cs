/*
 * Shows a sketch field and opens a drawing page when it is tapped. The value label and image bind
 * to HasValue and TextValue, and sit in a two-column grid with the image spanning both rows. A tap
 * records the current value, pushes a modal DrawingPage and waits for its result. It then restores
 * the form's scroll position and either keeps the new media, stamped with the last known location,
 * or puts back the recorded value. An accepted change is raised through OnFieldValueChanged and
 * saved as a draft through the view model, while IsBusy and ViewModel.IsBusy mark the work in
 * progress.
 */
using MitaNex.Mobile.CustomEventArgs;
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Models.Domain.Forms;
using MitaNex.Mobile.ViewModels;
using MitaNex.Mobile.Views;

namespace MitaNex.Mobile.Controls.DataCollector;

public class SketchFieldControl : BaseFieldControl
{
    #region Fields
    private SketchField _sketchField;

    #endregion

    #region Properties

    public Label FieldValueLabel { get; private set; }

    #endregion

    #region Construction
    public SketchFieldControl(SketchField sketchField, DataCollectorSubmissionViewModel viewModel, bool readOnly, Action<string, string> openToolTipPDFAction) : base(sketchField, viewModel, readOnly, openToolTipPDFAction)
    {
        _sketchField = sketchField;

        FieldValueLabel = new Label
        {
            LineBreakMode = LineBreakMode.WordWrap,
            Style = Application.Current.Resources[ValueLabelStyleName] as Style
        };

        Image signatureIcon = new Image
        {
            Source = "signature_icon.png",
            IsVisible = false
        };

        // These bindings give only property paths, so they resolve against whatever BindingContext
        // the control carries.
        signatureIcon.SetBinding(Image.IsVisibleProperty, "HasValue");
        FieldValueLabel.SetBinding(Label.TextProperty, "TextValue");
        FieldValueLabel.SetBinding(Label.IsVisibleProperty, "HasValue");

        var layout = new Grid();
        layout.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
        // The fixed 40-unit column holds the image, which spans both rows below so it sits beside
        // the field name and the value.
        layout.ColumnDefinitions.Add(new ColumnDefinition() { Width = 40 });
        layout.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Star });
        layout.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Star });
        layout.Add(CreateFieldLabel(_sketchField.FieldName, _sketchField.IsMandatory), 0, 0);
        layout.Add(CreateValueView(FieldValueLabel), 0, 1);
        layout.Add(signatureIcon, 1, 0);
        layout.SetRowSpan(signatureIcon, 2);

        View[] views = { layout };
        ConstructField(views, CreateFieldTapGestureRecogniser(ReadOnly), sketchField);  
    }
    #endregion

    public override async Task ClearValue(bool forceIfReadonly = false)
    {
        // Nothing is persisted unless the field is editable or the clear is forced, and the field
        // has a value.
        if ((!ReadOnly || forceIfReadonly) && _sketchField.HasValue)
        {
            _sketchField.Value = null;
            await ViewModel.PersistDraftSubmission(_sketchField);
        }
    }

    private TapGestureRecognizer[] CreateFieldTapGestureRecogniser(bool readOnly)
    {
        TapGestureRecognizer[] tagGestureRecognisers = new TapGestureRecognizer[0];

        // A read-only field with no value gets an empty array, so tapping does nothing; a
        // read-only field with a value can still open the page to view it.
        if (!readOnly || _sketchField.HasValue)
        {
            tagGestureRecognisers = new TapGestureRecognizer[]
            {
                new TapGestureRecognizer
                {
                    Command = new Command(async () => await OnTapped())
                }
            };
        }

        return tagGestureRecognisers;
    }

    public async Task OnTapped()
    {
        try
        {
            // The view model is marked busy before the re-entry check, and every path, including
            // the catch, clears it again.
            ViewModel.IsBusy = true;
            if (!IsBusy && await UnfocusAllEntryControls())
            {
                IsBusy = true;
                // Kept so it can be restored when the field is not dirty or the update is refused.
                DataCollectorMedia mediaBefore = _sketchField.Value;

                // Location is tracked only if permission is granted; otherwise LastKnownLocation
                // may stay null and the coordinates fall back to 0.
                if (await Permissions.RequestAsync<Permissions.LocationWhenInUse>() == PermissionStatus.Granted)
                {
                    await EnsurePageIsListeningGeoLocationAsync();
                }

                DrawingPage drawingPage = new DrawingPage(new DrawingViewModel(_sketchField), ReadOnly) { Title = _sketchField.Title };
                // The scroll offset is read before the modal is pushed so the form can return to
                // the same place afterwards.
                double scrollY = ParentFormScrollView.ScrollY;
                await Navigation.PushModalAsync(drawingPage);
                // On iOS the form's scroll view is hidden while the drawing page is shown, and it
                // is made visible again below.
                ParentFormScrollView.IsVisible = DeviceInfo.Platform != DevicePlatform.iOS;
                ViewModel.IsBusy = false;

                // This await lasts for the whole time the user spends on the drawing page.
                DataCollectorMedia result = await drawingPage.GetFieldValue();

                // The pop is skipped when the modal stack is already empty.
                if (Navigation.ModalStack.Count > 0)
                {
                    await Navigation.PopModalAsync();
                }

                ParentFormScrollView.IsVisible = true;
                ParentFormScrollView.SetScrollY?.Invoke(scrollY);
                await ParentFormScrollView.ScrollToAsync(0, scrollY, false);

                // The result is kept only if the field is dirty and IsUpdateAllowed agrees;
                // otherwise the value recorded before the tap is put back.
                if (_sketchField.IsDirty && await IsUpdateAllowed(result))
                {
                    // A null result or one without a filename leaves Value as it is, but a dirty
                    // field still raises the change and is persisted below.
                    if ((result is not null) && !string.IsNullOrEmpty(result.Filename))
                    {
                        _sketchField.Value = result;
                        if (_sketchField.IsDirty)
                        {
                            _sketchField.Value.Latitude = LastKnownLocation != null ? LocationHelper.ConvertLatLongDouble(LastKnownLocation.Latitude) : 0;
                            _sketchField.Value.Longitude = LastKnownLocation != null ? LocationHelper.ConvertLatLongDouble(LastKnownLocation.Longitude) : 0;
                            _sketchField.IsDirty = true;
                        }

                        MoveToNextControl();
                    }

                    if (_sketchField.IsDirty)
                    {
                        OnFieldValueChanged(new FieldValueChangedEventArgs(_sketchField.DataCollectorField.DataCollectorFieldReferenceID, _sketchField));
                        await ViewModel.PersistDraftSubmission(_sketchField);
                    }
                }
                else
                {
                    _sketchField.Value = mediaBefore;
                }

                // Listening stops whether the result was kept or discarded.
                StopListeningGeoLocation();
                IsBusy = false;
            }
            ViewModel.IsBusy = false;
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
            IsBusy = false;
            ViewModel.IsBusy = false;
        }
    }

    public override void Dispose()
    {
        base.Dispose();
        Children.Clear();
    }
}
