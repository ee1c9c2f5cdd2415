/*
 * Shows a map page where the user views or picks a location, and returns the result to the caller
 * through a task. The caller calls InitExistingLocation or InitNewLocation to center the map and
 * place the pin, then awaits GetFieldValue. The Done, Clear and Back actions complete that task
 * with the last recorded point, null or the initial location. While the page is visible it listens
 * for device location updates. Map taps and those updates share UpdateLocation, which moves the
 * pin only after the move-pin confirmation sets _captureChanges.
 */
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Resources.Translations;
using MitaNex.Mobile.Services;
using Microsoft.Maui.Controls.Maps;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Maps;
using System;
using System.Threading.Tasks;
using Location = Microsoft.Maui.Devices.Sensors.Location;

namespace MitaNex.Mobile.Views;
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class LocationSelectionPage : ContentPage
{
    /// <summary>
    /// GetFieldValue creates this and each completing action sets it back to null, so each pending
    /// request completes at most once. An action taken with no pending request does nothing.
    /// </summary>
    private TaskCompletionSource<Location> _taskCompletionSource;
    private Location _initialLocation;
    private Location _lastKnownLocation;
    /// <summary>
    /// Only the move-pin confirmation sets this. Before that, device fixes only refresh
    /// _lastKnownLocation. Afterwards device fixes are ignored, and map taps move the pin.
    /// </summary>
    private bool _captureChanges = false;
    private bool _isReadOnly;
    private string _mapType;
    private int? _googleZoomLevel;
    private bool _locationMovePinDisabled;

    public LocationSelectionPage(bool isReadOnly, string mapType, int? googleZoomLevel, bool locationMovePinDisabled)
    {
        InitializeComponent();
        MitaNex.Mobile.Diagnostics.LocalDiagnostics.LogEvent("Opening Location page");
        _isReadOnly = isReadOnly;
        _mapType = mapType;
        // A null zoom level becomes 15, so CalculateRadius still uses the zoom-based radius.
        _googleZoomLevel = googleZoomLevel ?? 15;
        _locationMovePinDisabled = locationMovePinDisabled;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        var geoLocationService = DependencyService.Get<IGeoLocationService>();
        // OnDisappearing removes this same handler, so events are received only while the page is
        // shown.
        geoLocationService.GeoLocationChanged += LocationSelectionPage_GeoLocationChanged;
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        var geoLocationService = DependencyService.Get<IGeoLocationService>();
        geoLocationService.GeoLocationChanged -= LocationSelectionPage_GeoLocationChanged;
    }

    void LocationSelectionPage_GeoLocationChanged(object sender, Microsoft.Maui.Devices.Sensors.GeolocationLocationChangedEventArgs geolocationLocationChangedEventArgs)
    {
        // Before capture starts, UpdateLocation only records the fix without moving the pin, so
        // Done returns the newest device position.
        if (!_captureChanges)
        {
            UpdateLocation(geolocationLocationChangedEventArgs.Location);
        }
    }

    public void InitExistingLocation(Location initialLocation, Location lastKnownLocation, DateTime lastKnownDateTime)
    {
        try
        {
            // Only latitude and longitude are kept, so Back returns a new object rather than the
            // caller's instance.
            _initialLocation = new Location(initialLocation.Latitude, initialLocation.Longitude);
            _lastKnownLocation = lastKnownLocation;
            ConfigureMap();
            // Passing true sizes the view from the zoom level instead of the current visible
            // region.
            SetLocation(initialLocation, true);
            if (!_isReadOnly)
            {
                // An existing value offers Clear rather than Done until the user confirms a pin
                // move.
                ShowCLearButton();
                InitValidation();
            }
        }
        catch (Exception ex) { Logging.LogException(ex); }
    }

    public void InitNewLocation(Location lastKnownLocation)
    {
        try
        {
            _initialLocation = null;
            _lastKnownLocation = lastKnownLocation;
            ConfigureMap();
            SetLocation(lastKnownLocation, true);
            ShowDoneButton();
            if (!_isReadOnly)
            {
                InitValidation();
            }
        }
        catch (Exception ex) { Logging.LogException(ex); }
    }

    private void InitValidation()
    {
        // The map stays locked until the user confirms through the move-pin label.
        Map.IsEnabled = false;
        if (!_locationMovePinDisabled)
        {
            MovePinLabel.IsVisible = true;
            MovePinLabel.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    // If the map is already enabled, result is false, so a repeated tap neither
                    // prompts nor resets anything.
                    var result = !Map.IsEnabled;
                    if (result)
                    {
                        result = await DisplayAlert(AppResources.MovePin, AppResources.ConfirmMovePin, AppResources.Yes, AppResources.No);
                    }
                    if (result)
                    {
                        _captureChanges = true;

                        // Removes the old pin so that the next map tap, now captured, places the
                        // new one.
                        Map.Pins.Clear();
                        Map.IsEnabled = true;
                        instructionLabel.IsVisible = true;
                        ShowDoneButton();
                    }
                })
            });
        }
    }

    public void UpdateLocation(Location location)
    {
        try
        {
            // Every call records the point, but the pin moves only while capture is on.
            _lastKnownLocation = location;
            if (_captureChanges)
            {
                SetLocation(location);
            }
        }
        catch (Exception ex) { Logging.LogException(ex); }
    }

    private void SetLocation(Location location, bool applyZoom = false)
    {
        // Without zoom, the current visible radius is kept, so the user's zoom survives the move.
        Distance radius = applyZoom ? CalculateRadius(location.Latitude) : Map.VisibleRegion.Radius;

        Map.MoveToRegion(MapSpan.FromCenterAndRadius(
                        new Location(location.Latitude, location.Longitude), radius));
        Map.Pins.Clear();
        Map.Pins.Add(new Pin()
        {
            Location = new Location(location.Latitude, location.Longitude),
            Type = PinType.Generic,
            Label = "My Location"
        });
    }

    private Distance CalculateRadius(double? latitude)
    {
        if (_googleZoomLevel.HasValue && latitude.HasValue)
        {
            // This is Web Mercator ground resolution: 156543.03392 metres per pixel at the equator
            // at zoom 0, scaled by the cosine of the latitude and halved per zoom step. For
            // example, latitude 0 at zoom 15 gives about 4.777 m/px, and a 400-unit-wide page
            // gives a radius of about 955 m.
            double metersPerPixel = 156543.03392 * Math.Cos(latitude.Value * Math.PI / 180)
                / Math.Pow(2, _googleZoomLevel.Value);
            // The smaller page dimension is used so that the span fits in either orientation.
            double screenWidth = Math.Min(Application.Current.MainPage.Width, Application.Current.MainPage.Height);
            double radiusInMeters = (metersPerPixel * screenWidth) / 2;

            return Distance.FromMeters(radiusInMeters);
        }
        else
        {
            return Distance.FromMeters(500);
        }
    }

    #region Events

    public Task<Location> GetFieldValue()
    {
        _taskCompletionSource = new TaskCompletionSource<Location>();
        return _taskCompletionSource.Task;
    }

    private void ToolbarItem_DoneClicked(object sender, EventArgs e)
    {
        _taskCompletionSource?.SetResult(new Location(_lastKnownLocation.Latitude, _lastKnownLocation.Longitude));
        _taskCompletionSource = null;
    }

    private async void ToolbarItem_ClearClicked(object sender, EventArgs e)
    {
        bool result = await DisplayAlert(AppResources.Clear, AppResources.ConfirmClearValue, AppResources.Yes, AppResources.No);
        if (result)
        {
            // Null tells the caller that the value was cleared.
            _taskCompletionSource?.SetResult(null);
            _taskCompletionSource = null;
        }
    }

    private void ToolbarItem_BackClicked(object sender, EventArgs e)
    {
        // Discards any moves and returns the starting value, which is null for a new location.
        _taskCompletionSource?.SetResult(_initialLocation);
        _taskCompletionSource = null;
    }

    protected override bool OnBackButtonPressed()
    {
        _taskCompletionSource?.SetResult(_initialLocation);
        _taskCompletionSource = null;
        // Returning true marks the hardware back press as handled, so the default navigation does
        // not run.
        return true;
    }

    private void Map_MapClicked(object sender, MapClickedEventArgs e)
    {
        UpdateLocation(new Location()
        {
            Latitude = e.Location.Latitude,
            Longitude = e.Location.Longitude
        });
    }

    #endregion

    private void ConfigureMap()
    {
        // Any other value, including null, gives a street map.
        if (_mapType == "hybrid")
        {
            Map.MapType = MapType.Hybrid;
        }
        else
        {
            Map.MapType = MapType.Street;
        }
    }

    private void ShowDoneButton()
    {
        DoneButton.IsVisible = true;
        ClearButton.IsVisible = false;
    }

    private void ShowCLearButton()
    {
        ClearButton.IsVisible = true;
        DoneButton.IsVisible = false;
    }
}
