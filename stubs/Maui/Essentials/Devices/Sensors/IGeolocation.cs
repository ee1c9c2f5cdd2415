// Stand-in for MAUI Essentials: IGeolocation.
namespace Microsoft.Maui.Devices.Sensors;

/// <summary>
/// MAUI's IGeolocation also has a ListeningFailed event.
/// </summary>
public interface IGeolocation
{
    bool IsListeningForeground { get; }

    event EventHandler<GeolocationLocationChangedEventArgs> LocationChanged;

    Task<Location> GetLastKnownLocationAsync();

    Task<Location> GetLocationAsync(GeolocationRequest request = null, CancellationToken cancelToken = default);

    Task<bool> StartListeningForegroundAsync(GeolocationListeningRequest request);

    void StopListeningForeground();
}
