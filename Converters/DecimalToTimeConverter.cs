/*
 * Converts a decimal number of hours to text such as "1 hours, 45 minutes", and parses text in
 * that layout back into decimal hours.
 */
using System;
using System.Globalization;

namespace MitaNex.Mobile.Converters
{
    public class DecimalToTimeConverter : Microsoft.Maui.Controls.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string result = "";
            if (value != null)
            {
                // Takes the whole-hour part, so 1.75 gives 1. The hours phrase is left out when
                // this is zero, so 0.5 reads just "30 minutes".
                decimal hours = decimal.Truncate((decimal)(decimal?)value);
                if (hours != 0)
                {
                    result = $"{hours} hours, ";
                }
                // Multiplies the fraction by 60 and rounds it: 1.75 gives 0.75 * 60 = 45, which
                // produces "1 hours, 45 minutes".
                decimal minutes = decimal.Round((((decimal)(decimal?)value - hours) * 60));
                result += $"{minutes} minutes";
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!string.IsNullOrEmpty(value as string))
            {
                decimal hours = new decimal(0);
                decimal minutes = new decimal(0);
                string stringValue = value as string;
                if(stringValue.Contains("hours"))
                {
                    // Expects the exact layout that Convert writes. For "1 hours, 45 minutes", the
                    // minutes are the text between ", " and " minutes", so the result is 1 + 45/60
                    // = 1.75.
                    hours = decimal.Parse(stringValue.Substring(0, stringValue.IndexOf(" hours")));
                    if (stringValue.Contains(" minutes"))
                        minutes = decimal.Parse(stringValue.Substring(stringValue.IndexOf(", ") + 2, stringValue.IndexOf(" minutes") - (stringValue.IndexOf(", ") + 2)));
                } else
                {
                   if (stringValue.Contains(" minutes"))
                       minutes = decimal.Parse(stringValue.Substring(0, stringValue.IndexOf(" minutes")));
                }
                return hours + minutes / 60;
            }
            return null;
        }
    }
}
