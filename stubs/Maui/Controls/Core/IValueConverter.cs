// Stand-in for MAUI: a converter a binding runs its values through.
using System.Globalization;

namespace Microsoft.Maui.Controls;

public interface IValueConverter
{
    object Convert(object value, Type targetType, object parameter, CultureInfo culture);

    object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
}
