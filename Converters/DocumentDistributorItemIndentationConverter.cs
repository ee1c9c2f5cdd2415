/*
 * Sets the padding of an entry in the document distributor list. Documents shown under a folder
 * and non-root folders get a left inset of 20. Root folders, other documents and any other value
 * get 10.
 */
using System;
using System.Globalization;
using MitaNex.Mobile.Models.Domain;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace MitaNex.Mobile.Converters
{
    public class DocumentDistributorItemIndentationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Top and bottom padding, shared by every case.
            double vertical = 12;

            if (value is DocumentDistributorDocument)
            {
                if ((value as DocumentDistributorDocument).ShowUnderFolder)
                    return new Thickness(20, vertical, 10, vertical);
            }
            else if (value is DocumentDistributorFolder)
            {
                if (!(value as DocumentDistributorFolder).IsRootFolder)
                    return new Thickness(20, vertical, 10, vertical);
            }

            return new Thickness(10, vertical, 10, vertical);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
