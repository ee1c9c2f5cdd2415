// Stand-in for MAUI Essentials: Geolocation, answered from the position the host gives the device (HeadlessDevice.CurrentLocation).
namespace Microsoft.Maui.Devices.Sensors;

public static class Geolocation
{
    private static readonly HeadlessGeolocation _default = new();

    public static IGeolocation Default => _default;

    internal static void OnLocationSet(Location location) => _default.OnLocationSet(location);

    private sealed class HeadlessGeolocation : IGeolocation
    {
        private volatile bool _isListening;

        public bool IsListeningForeground => _isListening;

        public event EventHandler<GeolocationLocationChangedEventArgs> LocationChanged;

        public Task<Location> GetLastKnownLocationAsync() => Task.FromResult(CopyOfCurrent());

        /// <summary>
        /// Accuracy and timeout are ignored and no permission is checked; MAUI honours both and
        /// throws when location access is denied.
        /// </summary>
        public Task<Location> GetLocationAsync(GeolocationRequest request = null, CancellationToken cancelToken = default)
        {
            cancelToken.ThrowIfCancellationRequested();
            return Task.FromResult(CopyOfCurrent());
        }

        public Task<bool> StartListeningForegroundAsync(GeolocationListeningRequest request)
        {
            ArgumentNullException.ThrowIfNull(request);
            if (_isListening)
            {
                throw new InvalidOperationException("The device is already listening to location changes.");
            }
            _isListening = true;
            // The current position is raised at once, not only on a first fix.
            var current = HeadlessDevice.CurrentLocation;
            if (current != null)
            {
                OnLocationSet(current);
            }
            return Task.FromResult(true);
        }

        public void StopListeningForeground()
        {
            _isListening = false;
        }

        public void OnLocationSet(Location location)
        {
            if (location == null)
            {
                return;
            }
            HeadlessDevice.Raise(() =>
            {
                if (_isListening)
                {
                    LocationChanged?.Invoke(this, new GeolocationLocationChangedEventArgs(new Location(location)));
                }
            });
        }

        private static Location CopyOfCurrent()
        {
            var current = HeadlessDevice.CurrentLocation;
            return current == null ? null : new Location(current);
        }
    }
}
