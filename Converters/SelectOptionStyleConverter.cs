/*
 * Turns a string resource key into a Style from the application resources. It falls back to
 * ListItemTextStyle when the value is null, not a string, or empty, and ConvertBack returns null.
 */
namespace MitaNex.Mobile.Converters;
public class SelectOptionStyleConverter : IValueConverter
{
    public object? Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var style = Application.Current.Resources["ListItemTextStyle"] as Style;
        if (value as string is var styleKey &&  !string.IsNullOrEmpty(styleKey))
        {
            style = Application.Current.Resources[styleKey] as Style;

        }
        return style;
    }

    public object? ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return null;
    }
}
