namespace MitaNex.Mobile.Converters;

/// <summary>
/// Shows a control only when its count is above zero.
/// </summary>
public class ControlVisibleIntegerValueConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Null, non-int values and counts of zero or below all hide the control.
        return value is int count && count > 0;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return null;
    }
}
