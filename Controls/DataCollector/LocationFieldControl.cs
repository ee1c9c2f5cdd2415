/*
 * Lets the user view or pick a map location for a location field. The value label and pin icon are
 * bound to the field and appear only when it has a value. A tap asks for location permission,
 * starts listening for location updates when permission is granted, and opens a modal
 * LocationSelectionPage starting from the stored value or the last known position. The page's
 * result is saved only when editable, changed and allowed; the draft is then persisted and focus
 * moves on. Location listening is stopped afterwards unless the data collector uses continuous
 * GPS.
 */
using MitaNex.Mobile.CustomEventArgs;
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Models.Domain.Forms;
using MitaNex.Mobile.Resources.Translations;
using MitaNex.Mobile.ViewModels;
using MitaNex.Mobile.Views;

namespace MitaNex.Mobile.Controls.DataCollector;

public class LocationFieldControl : BaseFieldControl
{
    private readonly LocationField _locationField;

    public LocationFieldControl(LocationField locationField, DataCollectorSubmissionViewModel viewModel, bool readOnly, Action<string, string> openToolTipPDFAction)
        : base(locationField, viewModel, readOnly, openToolTipPDFAction)
    {
        _locationField = locationField;

        var valueLabel = new Label
        {
            LineBreakMode = LineBreakMode.WordWrap,
            Style = Application.Current.Resources[ValueLabelStyleName] as Style
        };

        valueLabel.SetBinding(Label.TextProperty, nameof(LocationField.TextValue));
        valueLabel.SetBinding(IsVisibleProperty, nameof(LocationField.HasValue));

        var locationIcon = new Image { Source = Constants.Icons.Location, IsVisible = false };
        locationIcon.SetBinding(IsVisibleProperty, nameof(LocationField.HasValue));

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

        grid.Add(CreateFieldLabel(locationField.FieldName, locationField.IsMandatory), 0, 0);
        grid.Add(CreateValueView(valueLabel), 0, 1);
        grid.Add(locationIcon, 1, 0);
        // The icon spans both rows so it sits beside both the label and the value.
        Grid.SetRowSpan(locationIcon, 2);

        // Read-only fields with no value get no tap handler, since there would be nothing to show.
        var recognisers = !ReadOnly || locationField.HasValue
            ? new[] { new TapGestureRecognizer { Command = new Command(async () => await OnTapped()) } }
            : Array.Empty<TapGestureRecognizer>();

        ConstructField(new View[] { grid }, recognisers, locationField);
    }

    private bool ContinuousGPSEnabled => ViewModel.DataCollector?.ContinuousGPSEnabled == true;

    public async Task OnTapped()
    {
        // Taps are ignored while busy, or when the entry controls cannot all be unfocused.
        if (IsBusy || !await UnfocusAllEntryControls())
        {
            return;
        }

        IsBusy = true;

        try
        {
            if (await Permissions.RequestAsync<Permissions.LocationWhenInUse>() != PermissionStatus.Granted)
            {
                LocalDiagnostics.LogEvent("Location permissions not granted.");

                // Without permission, an existing value can still be viewed; only an empty field
                // stops here with an alert.
                if (!_locationField.HasValue)
                {
                    await DisplayAlert(AppResources.Alert, AppResources.LocationPermissionsNotGranted, AppResources.OK);
                    return;
                }
            }
            else
            {
                await EnsurePageIsListeningGeoLocationAsync(ContinuousGPSEnabled);
            }

            ViewModel.IsBusy = false;

            // Uses the cached position, then the platform's last known position, and finally
            // latitude and longitude 0, 0, so the page always gets a start point.
            var lastKnownLocation = LastKnownLocation
                ?? await Geolocation.Default.GetLastKnownLocationAsync()
                ?? new Location(0, 0);

            var page = new LocationSelectionPage(ReadOnly, _locationField.DataCollectorField.MapType, _locationField.DataCollectorField.GoogleZoomLevel, _locationField.LocationMovePinDisabled)
            {
                Title = _locationField.FieldName
            };

            if (_locationField.HasValue)
            {
                page.InitExistingLocation(_locationField.Value, lastKnownLocation, _locationField.DataCollectorSubmissionField.ClientUpdatedTimeStamp);
            }
            else
            {
                page.InitNewLocation(lastKnownLocation);
            }

            await Navigation.PushModalAsync(page);

            var result = await page.GetFieldValue();

            // The page is popped only if the modal stack still holds something, since it may
            // already have been dismissed.
            if (Navigation.ModalStack.Count > 0)
            {
                await Navigation.PopModalAsync();
            }

            if (!ContinuousGPSEnabled)
            {
                StopListeningGeoLocation();
            }

            // A value is saved only when the control is editable, the result differs from the
            // stored location and IsUpdateAllowed agrees. Listeners are told of the change before
            // the draft is persisted.
            if (!ReadOnly && !IsSameLocation(result, _locationField.Value) && await IsUpdateAllowed(result))
            {
                _locationField.Value = result;
                OnFieldValueChanged(new FieldValueChangedEventArgs(_locationField.DataCollectorField.DataCollectorFieldReferenceID, _locationField));
                await ViewModel.PersistDraftSubmission(_locationField);

                // Focus moves to the next control only when a location was set, not when the
                // result cleared it.
                if (_locationField.HasValue)
                {
                    MoveToNextControl();
                }
            }
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
        }
        finally
        {
            ViewModel.IsBusy = false;
            IsBusy = false;
        }
    }

    public override async Task ClearValue(bool forceIfReadonly = false)
    {
        if ((!ReadOnly || forceIfReadonly) && _locationField.HasValue)
        {
            _locationField.ClearValue();
            await ViewModel.PersistDraftSubmission(_locationField);
        }
    }

    private static bool IsSameLocation(Location first, Location second)
    {
        // Two nulls count as the same location; one null and one location do not.
        if (first == null || second == null)
        {
            return first == second;
        }

        // Only exact latitude and longitude are compared; other Location properties are ignored.
        return first.Latitude == second.Latitude && first.Longitude == second.Longitude;
    }

    public override void Dispose()
    {
        base.Dispose();
        Children.Clear();
    }
}
