/*
 * Converts degree-minute-second coordinates to signed decimal degrees, and rounds doubles into
 * decimals.
 */
namespace MitaNex.Mobile.Helpers;

public static class LocationHelper
{
    public static double ConvertDMS2Decimal(double degrees, double minutes, double seconds, string direction)
    {
        var coord = double.NaN;

        // South and west become negative; 51° 30' 36" N gives 51 + 0.5 + 0.01 = 51.51.
        var decimalDegreeValue = (Math.Abs(degrees) + (minutes / 60) + (seconds / 3600)) * (direction == "S" || direction == "W" ? -1 : 1);
        var absDegreeValue = Math.Abs(decimalDegreeValue);

        // E or W allows up to 180 and any other direction up to 90, with minutes and seconds under
        // 60; input outside these limits returns NaN.
        if ((((direction == "W" || direction == "E") && degrees <= 180 && absDegreeValue <= 180)
            || (degrees <= 90 && absDegreeValue <= 90)) && minutes < 60 && seconds < 60)
        {
            coord = decimalDegreeValue;
        }

        return coord;
    }

    public static decimal ConvertLatLongDouble(double latLong)
    {
        return Convert.ToDecimal(Math.Round(latLong, 10));
    }
}
