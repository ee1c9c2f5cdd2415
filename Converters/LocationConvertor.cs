/*
 * Formats a device Location as "{latitude, longitude}" and gives an empty string for null.
 * ConvertBack returns null.
 */
using System;
using System.Globalization;

namespace MitaNex.Mobile.Converters
{
    public class LocationConvertor : Microsoft.Maui.Controls.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string retVal = string.Empty;

            Microsoft.Maui.Devices.Sensors.Location location = (Microsoft.Maui.Devices.Sensors.Location)value;
            if (location != null)
                retVal = "{" + location.Latitude.ToString() + ", " + location.Longitude.ToString() + "}";
            
            return retVal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
