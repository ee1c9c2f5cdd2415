// Stand-in for MAUI Essentials: Location, a position on Earth as a location provider reports it.
namespace Microsoft.Maui.Devices.Sensors;

public class Location
{
    public Location()
    {
        Timestamp = DateTimeOffset.UtcNow;
    }

    public Location(double latitude, double longitude)
        : this()
    {
        Latitude = latitude;
        Longitude = longitude;
    }

    public Location(double latitude, double longitude, double altitude)
        : this(latitude, longitude)
    {
        Altitude = altitude;
    }

    /// <summary>
    /// This stub copies only these five values; MAUI's Location also carries speed, course and
    /// vertical accuracy.
    /// </summary>
    public Location(Location point)
    {
        ArgumentNullException.ThrowIfNull(point);
        Latitude = point.Latitude;
        Longitude = point.Longitude;
        Altitude = point.Altitude;
        Accuracy = point.Accuracy;
        Timestamp = point.Timestamp;
    }

    public double Latitude { get; set; }

    public double Longitude { get; set; }

    public double? Altitude { get; set; }

    /// <summary>Horizontal accuracy in metres.</summary>
    public double? Accuracy { get; set; }

    public DateTimeOffset Timestamp { get; set; }

    public override string ToString() =>
        $"Latitude: {Latitude}, Longitude: {Longitude}, Altitude: {Altitude?.ToString() ?? "null"}, Accuracy: {Accuracy?.ToString() ?? "null"}, Timestamp: {Timestamp}";
}
