/*
 * Chooses the Style for the text of an app list entry by looking it up by name in the
 * application's resource dictionary. Unread-document and inbox entries get their own styles.
 */
using System;
using System.Globalization;
using MitaNex.Mobile.Enums;
using Microsoft.Maui.Controls;

namespace MitaNex.Mobile.Converters
{
    public class ApplistStyleConverter : IValueConverter
    {
        #region IValueConverter implementation

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This default applies to null and to every AppType except the two handled below. The
            // as-cast gives null if the resource found under the key is not a Style.
            Style retVal = Application.Current.Resources["AppListText"] as Style;
            if (value != null)
            {
                switch ((AppType)value)
                {
                    case AppType.UnreadDocument:
                        retVal = Application.Current.Resources["AppListUnreadDocumentsText"] as Style;
                        break;
                    case AppType.Inbox:
                        retVal = Application.Current.Resources["AppListInboxText"] as Style;
                        break;
                    default:
                        break;
                }
            }

            return retVal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
