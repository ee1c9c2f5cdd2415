namespace MitaNex.Mobile.Converters;

/// <summary>
/// Shows a time stamp stored in UTC in the device's time.
/// </summary>
public class DateTimeConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The stored kind is ignored and forced to UTC; MinValue passes through unconverted, so an
        // unset date is not shifted.
        return value is DateTime dateTime && dateTime != DateTime.MinValue ? DateTime.SpecifyKind(dateTime, DateTimeKind.Utc).ToLocalTime() : value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return null;
    }
}
