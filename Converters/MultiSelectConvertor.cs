/*
 * Shows a list of selected options as their titles joined by ", " in list order. Null or an empty
 * list gives an empty string. Nothing is filtered or sorted.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MitaNex.Mobile.Models.Domain.Forms;

namespace MitaNex.Mobile.Converters
{
    public class MultiSelectConvertor : Microsoft.Maui.Controls.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string retVal = string.Empty;
            if (value != null)
            {
                // The value must be a List<SelectOption>, or this cast throws.
                List<SelectOption> selected = (List<SelectOption>)value;
                if (selected != null && selected.Any())
                {
                    retVal = string.Join(", ", (from x in selected
                                                select x.Title).ToArray());
                }
            }
            return retVal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
