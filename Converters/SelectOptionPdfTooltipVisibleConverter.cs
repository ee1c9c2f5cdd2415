/*
 * Reports whether any option in a list of selected options has a PdfUrl. Null or an empty list
 * gives false. ConvertBack throws.
 */
using MitaNex.Mobile.Models.Domain.Forms;
using Microsoft.Maui.Controls;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace MitaNex.Mobile.Converters
{
    class SelectOptionPdfTooltipVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var retVal = false;

            if (value == null)
                return retVal;

            // The value must be a List<SelectOption>, or this cast throws.
            var list = (List<SelectOption>)value;

            list = list.OrderBy(o => o.CascadingColumnId).ToList();

            if (list.Count == 0)
                return retVal;

            // Null entries in the list count as having no PdfUrl, through the ?. check.
            retVal = list.Any(option => !string.IsNullOrEmpty(option?.PdfUrl));

            return retVal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
