// Stand-in for MAUI: MapSpan, the region a map shows (a centre and its extent in degrees).
using Microsoft.Maui.Devices.Sensors;

namespace Microsoft.Maui.Maps;

public sealed class MapSpan
{
    private const double EarthRadiusKm = 6371;
    private const double EarthCircumferenceKm = EarthRadiusKm * 2 * Math.PI;

    public MapSpan(Location center, double latitudeDegrees, double longitudeDegrees)
    {
        Center = center;
        LatitudeDegrees = Math.Clamp(latitudeDegrees, 0, 90);
        LongitudeDegrees = Math.Clamp(longitudeDegrees, 0, 180);
    }

    public Location Center { get; }

    public double LatitudeDegrees { get; }

    public double LongitudeDegrees { get; }

    public Distance Radius
    {
        get
        {
            var latKm = LatitudeDegrees / 360 * EarthCircumferenceKm;
            var lonKm = LongitudeDegrees / 360 * EarthCircumferenceKm * Math.Cos(Center.Latitude * Math.PI / 180);
            return Distance.FromKilometers(Math.Min(latKm, lonKm) / 2);
        }
    }

    public static MapSpan FromCenterAndRadius(Location center, Distance radius)
    {
        var latDegrees = 2 * radius.Kilometers / EarthCircumferenceKm * 360;
        var cos = Math.Cos(center.Latitude * Math.PI / 180);
        var lonDegrees = cos == 0 ? 360 : latDegrees / cos;
        return new MapSpan(center, latDegrees, lonDegrees);
    }
}
