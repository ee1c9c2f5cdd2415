/*
 * Sizes a badge from the length of its text. One character uses the base width, and each further
 * character adds 0.33 of the base.
 */
using System;
using System.Globalization;
using Microsoft.Maui.Controls;

namespace MitaNex.Mobile.Converters
{
    public class BadgeWidthConverter : IValueConverter
    {
        private readonly double baseWidth;
        private const double widthRatio = 0.33;

        public BadgeWidthConverter() : this(14)
        {
        }

        public BadgeWidthConverter(double baseWidth)
        {
            this.baseWidth = baseWidth;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string stringValue = System.Convert.ToString(value);

            if (stringValue != null && stringValue.Length > 1)
            {
                // With the default base of 14, the text "123" has length 3, so the width is 14 *
                // (1 + 0.33 * 2) = 23.24.
                return baseWidth * (1 + widthRatio * (stringValue.Length - 1));
            }

            return baseWidth;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
