/*
 * Wraps the platform's foreground geolocation listener. Starting seeds LastKnownLocation from the
 * cached fix, subscribes and then listens, and each new fix updates LastKnownLocation before being
 * passed on through GeoLocationChanged. _isListening makes repeated start or stop calls return
 * early and becomes true only when the platform accepts the request.
 */
using MitaNex.Mobile.Diagnostics;

namespace MitaNex.Mobile.Services;

public class GeoLocationService : IGeoLocationService
{
    private bool _isListening;

    public event EventHandler<GeolocationLocationChangedEventArgs> GeoLocationChanged;

    public Location LastKnownLocation { get; private set; }

    public async Task StartGeoLocationListeningAsync(bool continuousGPSEnabled)
    {
        if (_isListening)
        {
            return;
        }

        try
        {
            // Only a null location is replaced by the cached fix, which can itself be null.
            LastKnownLocation ??= await Geolocation.Default.GetLastKnownLocationAsync();

            // Continuous GPS asks for best accuracy every second; otherwise the request is for
            // medium accuracy every five seconds.
            var request = continuousGPSEnabled
                ? new GeolocationListeningRequest(GeolocationAccuracy.Best, TimeSpan.FromSeconds(1))
                : new GeolocationListeningRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(5));

            // The handler is subscribed before listening starts and is removed again if starting
            // fails or throws.
            Geolocation.Default.LocationChanged += Geolocation_LocationChanged;
            _isListening = await Geolocation.Default.StartListeningForegroundAsync(request);

            if (!_isListening)
            {
                Geolocation.Default.LocationChanged -= Geolocation_LocationChanged;
            }

            LocalDiagnostics.LogEvent($"GPS listening started: {_isListening} (continuous: {continuousGPSEnabled})");
        }
        catch (Exception ex)
        {
            Geolocation.Default.LocationChanged -= Geolocation_LocationChanged;
            _isListening = false;
            Logging.LogException(ex);
        }
    }

    public void StopGeoLocationListening()
    {
        if (!_isListening)
        {
            return;
        }

        try
        {
            Geolocation.Default.LocationChanged -= Geolocation_LocationChanged;
            Geolocation.Default.StopListeningForeground();
            LocalDiagnostics.LogEvent("GPS listening stopped");
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
        }
        finally
        {
            _isListening = false;
        }
    }

    private void Geolocation_LocationChanged(object sender, GeolocationLocationChangedEventArgs e)
    {
        LastKnownLocation = e.Location;
        GeoLocationChanged?.Invoke(this, e);
    }
}
