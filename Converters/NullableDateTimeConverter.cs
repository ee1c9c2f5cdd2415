/*
 * Lets a DateTime? bind where a plain DateTime is needed. Null is shown as DateTime.MinValue. On
 * the way back, null, text that does not parse, and MinValue all become null.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using System;
using System.Globalization;

namespace MitaNex.Mobile.Converters
{
    public class NullableDateTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DateTime? val = (DateTime?)value;
            return (val.HasValue) ? val.Value : DateTime.MinValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DateTime? retVal = null;

            if (value != null)
            {
                DateTime returnDate = default(DateTime);
                if (DateTime.TryParse(value.ToString(), out returnDate))
                {
                    // Dropping MinValue, the value Convert shows for null, means an unset date
                    // stays null after a round trip.
                    if (DateTime.MinValue != returnDate)
                    {
                        retVal = returnDate;
                    }
                }
            }
            return retVal;
        }
    }
}
