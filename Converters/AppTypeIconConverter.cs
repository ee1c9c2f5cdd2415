/*
 * Turns an AppType into the image file name of its list icon. The collector and inbox types share
 * one icon, and the three document types share another.
 */
using System;
using System.Globalization;
using MitaNex.Mobile.Enums;

namespace MitaNex.Mobile.Converters
{
    public class AppTypeIconConverter : Microsoft.Maui.Controls.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string source = string.Empty;
            // The unboxing cast throws if the bound value is null or not an AppType. Any enum
            // value not listed below leaves source as the empty string.
            switch ((AppType)value)
            {
                case AppType.DataCollector:
                case AppType.Inbox:
                    source = "datacollectoricon.png";
                    break;
                case AppType.DocumentDistributor:
                case AppType.UnreadDocument:
                case AppType.FavouriteDocument:
                    source = "documentdistributoricon.png";
                    break;
            }

            return source;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
