/*
 * Maps a Sort value to an image file name and maps back to Sort.NotSet.
 */
using MitaNex.Mobile.Enums;

namespace MitaNex.Mobile.Converters;
public class SortOrderImageConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The lower-cased enum member name goes into the pattern, so each Sort member needs a
        // matching sort_order_ image.
        var order = ((MitaNex.Mobile.Enums.Sort)value).ToString().ToLower();
        return $"sort_order_{order}.png";
    }

    public object? ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // The incoming value is ignored.
        return MitaNex.Mobile.Enums.Sort.NotSet;
    }
}
