// Stand-in for MAUI Essentials: GeolocationLocationChangedEventArgs, a new fix while listening.
namespace Microsoft.Maui.Devices.Sensors;

public class GeolocationLocationChangedEventArgs : EventArgs
{
    public GeolocationLocationChangedEventArgs(Location location)
    {
        ArgumentNullException.ThrowIfNull(location);
        Location = location;
    }

    public Location Location { get; }
}
