namespace MitaNex.Mobile.Converters;

/// <summary>
/// An alert's document or video button takes room only when the alert has one.
/// </summary>
public class AlertColumnWidthConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Only a bound true gives the column room; null or any other value collapses it to zero
        // width.
        return value is true ? GridLength.Auto : new GridLength(0);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return null;
    }
}
