namespace MitaNex.Mobile.Converters;

/// <summary>
/// Shows a control only when it has something to show.
/// </summary>
public class ControlVisibleValueConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Text counts as empty when blank or whitespace; any other non-null value is shown.
        return value is string text ? !string.IsNullOrWhiteSpace(text) : value != null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return null;
    }
}
