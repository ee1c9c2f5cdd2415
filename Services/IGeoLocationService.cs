/*
 * Contract for location tracking: listening starts asynchronously, optionally continuous, raises
 * GeoLocationChanged events, exposes the last known location, and can be stopped.
 */
using Microsoft.Maui.Devices.Sensors;

namespace MitaNex.Mobile.Services;

internal interface IGeoLocationService
{
    event EventHandler<GeolocationLocationChangedEventArgs> GeoLocationChanged;
    Task StartGeoLocationListeningAsync(Boolean continuousGPSEnabled);
    void StopGeoLocationListening();
    Microsoft.Maui.Devices.Sensors.Location LastKnownLocation { get; }
}
