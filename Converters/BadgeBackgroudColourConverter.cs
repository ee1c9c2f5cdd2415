namespace MitaNex.Mobile.Converters;

/// <summary>
/// The alert badge shows red while there are unread alerts.
/// </summary>
public class BadgeBackgroudColourConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A non-int value or a count of zero or below leaves the badge transparent.
        return value is int count && count > 0 ? Color.FromArgb("#C8102E") : Colors.Transparent;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return null;
    }
}
