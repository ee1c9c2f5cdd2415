/*
 * Negates a boolean in both directions; any value that is not exactly true, including null,
 * becomes true.
 */
namespace MitaNex.Mobile.Converters;

public class InverseBooleanConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is not true;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is not true;
    }
}
