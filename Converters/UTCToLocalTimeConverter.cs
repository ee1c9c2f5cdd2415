/*
 * Converts a DateTime to local time. If the value is not a DateTime, the cast exception is logged
 * and null is returned; ConvertBack returns null.
 */
using MitaNex.Mobile.Diagnostics;

namespace MitaNex.Mobile.Converters;
public class UTCToLocalTimeConverter : IValueConverter
{
    public object? Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        try
        {
            var utcTime = (DateTime)value;
            // ToLocalTime treats a value of Unspecified kind as UTC and returns a Local value
            // unchanged.
            return utcTime.ToLocalTime();
        }
        catch(Exception ex)
        {
            Logging.LogException(ex);
        }
        return null;
    }

    public object? ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return null;
    }
}
