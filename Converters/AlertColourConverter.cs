/*
 * Maps an Alert to the colour its text is drawn in. The binding is one-way, so ConvertBack just
 * returns null.
 */
using System;
using System.Globalization;
using MitaNex.Mobile.Models.Domain;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace MitaNex.Mobile.Converters
{
    public class AlertColourConverter : IValueConverter
    {
        #region IValueConverter implementation

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Alert alert = value as Alert;
            if (alert != null)
            {
                // This check comes first, so an alert that is both being presented and already
                // read still gets the presented colour.
                if (alert.IsBeingPresented)
                {
                    return Color.FromArgb("#B33C40");
                }
                else if (alert.HasBeenRead)
                {
                    return Color.FromArgb("#838383");
                }

            }
            // Reached for null, for values that are not an Alert, and for unread alerts that are
            // not being presented.
            return Colors.Black;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
