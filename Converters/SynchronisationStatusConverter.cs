/*
 * Turns a SynchronisationStatus into localised status text. The eight named states fall into four
 * labels, and ConvertBack returns null.
 */
using MitaNex.Mobile.Enums;

namespace MitaNex.Mobile.Converters;
public class SynchronisationStatusConverter : IValueConverter
{
    public object? Convert(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        // The value must be a boxed SynchronisationStatus for this unboxing cast.
        var status = (SynchronisationStatus)value;
        switch (status)
        {
            case SynchronisationStatus.Deleted:
                return Resources.Translations.AppResources.SyncStatus_Deleted;
            case SynchronisationStatus.NotCompleted:
            // Unsubmitted Inbound and Outbound states read as not completed.
            case SynchronisationStatus.Outbound:
            case SynchronisationStatus.Inbound:
                return Resources.Translations.AppResources.SyncStatus_NotCompleted;
            case SynchronisationStatus.PendingSync:
                return Resources.Translations.AppResources.SyncStatus_Pending;
            case SynchronisationStatus.Synced:
            // Submitted inbound and outbound states read as complete, the same as Synced.
            case SynchronisationStatus.Outbound_Submitted:
            case SynchronisationStatus.Inbound_Submitted:
                return Resources.Translations.AppResources.SyncStatus_Complete;
            // Unnamed enum values give an empty string.
            default:
                return string.Empty;
        }
    }

    public object? ConvertBack(object value, Type targetType, object? parameter, CultureInfo culture)
    {
        return null;
    }
}
