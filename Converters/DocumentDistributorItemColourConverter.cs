/*
 * Colours an entry in the document distributor list. Root folders get one accent colour and other
 * folders get black. Documents that are within 30 days of their ValidTo date, or past it, get the
 * orange shade, and everything else gets grey.
 */
using System;
using System.Globalization;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Models.Domain;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace MitaNex.Mobile.Converters
{
    public class DocumentDistributorItemColourConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DocumentDistributorFolder)
            {
                return (value as DocumentDistributorFolder).IsRootFolder ?
                            Color.FromArgb("#B33C40") :
                            Colors.Black;
            }

            if (value is DocumentDistributorDocument)
            {
                var dueDate = (value as DocumentDistributorDocument).ValidTo;

                // Compares against the corrected current time in UTC. A document whose ValidTo is
                // 40 days ahead is still 10 days outside the window, so it falls through to grey.
                if (DateTimeHelper.NowCorrected().ToUniversalTime() > dueDate.AddDays(-30))
                    return Color.FromArgb("#F19741"); // orange.
            }

            return Color.FromArgb("#838383"); // grey.
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
