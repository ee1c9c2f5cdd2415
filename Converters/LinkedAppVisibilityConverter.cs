/*
 * Decides whether a linked-app element is visible. The result is true only when the
 * BaseFieldControl passed as the parameter is a linked app and the chosen option's title equals
 * its LinkedAppResponseFieldValue. The value can be a single SelectOption or a sequence of them.
 * Any other value or parameter gives false.
 */
using MitaNex.Mobile.Controls.DataCollector;
using MitaNex.Mobile.Models.Domain.Forms;
using Microsoft.Maui.Controls;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace MitaNex.Mobile.Converters
{
    class LinkedAppVisibilityConverter: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value is SelectOption && parameter is BaseFieldControl)
            {
                SelectOption option = (SelectOption)value;
                BaseFieldControl bfc = (BaseFieldControl)parameter;
                if (option != null && bfc.IsLinkedApp && option.Title == bfc.LinkedAppResponseFieldValue)
                {
                    return true;
                }
            }
            else if(value is IEnumerable<SelectOption> && parameter is BaseFieldControl)
            {
                // For a sequence, only the first entry is compared. An empty sequence gives null
                // here, so the result is false.
                SelectOption option = ((IEnumerable<SelectOption>)value).FirstOrDefault();
                BaseFieldControl bfc = (BaseFieldControl)parameter;
                if (option != null && bfc.IsLinkedApp && option.Title == bfc.LinkedAppResponseFieldValue)
                {
                    return true;
                }
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
