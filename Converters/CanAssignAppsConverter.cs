using MitaNex.Mobile.Enums;
using MitaNex.Mobile.Helpers;

namespace MitaNex.Mobile.Converters;

/// <summary>
/// Whether the signed-in user may assign an app of this type to other users.
/// </summary>
public class CanAssignAppsConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // False while nobody has logged in successfully; otherwise only data collectors and
        // document distributors qualify, and only with the mobile assign permission.
        return ApplicationVariable.LastSuccessfulLogin is { CanAssignAppsFromMobile: true }
            && value is AppType.DataCollector or AppType.DocumentDistributor;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return null;
    }
}
