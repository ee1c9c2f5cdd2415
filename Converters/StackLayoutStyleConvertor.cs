/*
 * Picks the container style for a form row, switching from FormFieldRow to FormFieldRowMandatory
 * when a field or submission needs its mandatory state highlighted. Null and other values keep
 * FormFieldRow.
 */
namespace MitaNex.Mobile.Converters;

public class StackLayoutStyleConvertor : IValueConverter
{
    public object? Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var containerStyle = Application.Current.Resources["FormFieldRow"] as Style;

        if (value is not null)
        {
            if (value is MitaNex.Mobile.Models.Domain.Forms.Field field)
            {
                if (field.HighlightAsMandatory)
                {
                    containerStyle = Application.Current.Resources["FormFieldRowMandatory"] as Style;
                }
            }
            else if (value is MitaNex.Mobile.ViewModels.DataCollectorSubmissionViewModel submission)
            {
                // A submission is flagged only once touched, meaning not new or with a dirty
                // file-from-site, and only when file-from-site is enabled, mandatory and has no
                // app ID. Example: a new record that is not dirty stays FormFieldRow even if
                // nothing is selected.
                if (!submission.IsNewRecord || submission.IsFileFromSiteDirty)
                {
                    if (submission.IsFileFromSiteEnabled && submission.IsFileFromSiteMandatory)
                    {
                        if (!submission.SelectedFileFromSiteAppID.HasValue)
                        {
                            containerStyle = Application.Current.Resources["FormFieldRowMandatory"] as Style;
                        }
                    }
                }
            }
        }
        return containerStyle;
    }

    public object? ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return null;
    }
}
