/*
 * Shows a DateTime? as text through DateTimeHelper.ToLongDateTime, with an empty string for null.
 * ConvertBack parses text into a DateTime and gives null if it does not parse.
 */
using MitaNex.Mobile.Helpers;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using System;
using System.Globalization;

namespace MitaNex.Mobile.Converters
{
    class NullableTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DateTime? val = (DateTime?)value;
            if (!val.HasValue)
                return string.Empty;
            else
                return DateTimeHelper.ToLongDateTime(val.Value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DateTime? retVal = null;

            if (value != null)
            {
                DateTime returnDate = default(DateTime);
                // TryParse reads the text in the current culture. Unlike
                // NullableDateTimeConverter, this converter keeps a parsed MinValue instead of
                // turning it into null.
                if (DateTime.TryParse(value.ToString(), out returnDate))
                {
                    retVal = returnDate;                  
                }
            }
            return retVal;
        }
    }
}
