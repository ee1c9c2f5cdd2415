/*
 * Binds a decimal to text and parses typed text back into a nullable decimal.
 */
namespace MitaNex.Mobile.Converters;

public class NullableDecimalConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // For example, 2.50 shows as "2.5", and null or a non-decimal value shows as empty text.
        return value is decimal number
            ? number.ToString("0.#####", culture)
            : string.Empty;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Empty or unparsable text yields null rather than zero.
        return decimal.TryParse(value as string, NumberStyles.Number, culture, out var number)
            ? number
            : (decimal?)null;
    }
}
