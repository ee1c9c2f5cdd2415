namespace MitaNex.Mobile.Converters;

/// <summary>
/// The alert badge's count is written only while there are unread alerts.
/// </summary>
public class BadgeTextColourConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A zero, negative or non-int count is drawn transparent, so the badge shows no number.
        return value is int count && count > 0 ? Colors.White : Colors.Transparent;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return null;
    }
}
