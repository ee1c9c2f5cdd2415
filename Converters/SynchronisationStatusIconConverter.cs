/*
 * Turns a SynchronisationStatus into a cloud icon file name, where the colour shows the state and
 * an arrow shows the direction. ConvertBack returns null.
 */
using MitaNex.Mobile.Enums;

namespace MitaNex.Mobile.Converters;
public class SynchronisationStatusIconConverter : IValueConverter
{
    public object? Convert(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        // The value must be a boxed SynchronisationStatus for this unboxing cast.
        var status = (SynchronisationStatus)value;
        switch (status)
        {
            case SynchronisationStatus.Deleted:
                return "cloud_grey.png";
            case SynchronisationStatus.NotCompleted:
                return "cloud_red.png";
            case SynchronisationStatus.PendingSync:
                return "cloud_orange.png";
            case SynchronisationStatus.Synced:
                return "cloud_green.png";
            // Inbound and Outbound use red like NotCompleted, and their submitted forms use green
            // like Synced, so only the arrow tells the direction.
            case SynchronisationStatus.Inbound:
                return "cloud_red_leftarrow.png";
            case SynchronisationStatus.Outbound:
                return "cloud_red_rightarrow.png";
            case SynchronisationStatus.Inbound_Submitted:
                return "cloud_green_leftarrow.png";
            case SynchronisationStatus.Outbound_Submitted:
                return "cloud_green_rightarrow.png";
            // Unnamed enum values give an empty string.
            default:
                return String.Empty;
        }
    }

    public object? ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        return null;
    }
}
