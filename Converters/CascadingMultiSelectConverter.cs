/*
 * Shows the selected options of a cascading multi-select as one comma-separated line. Only options
 * whose ReferenceID is among the ids given to the constructor are kept, and their titles are
 * sorted with AlphanumericComparer. Convert is the binding entry point and passes the work to
 * ConvertOptions. ConvertBack returns null.
 */
using MitaNex.Mobile.Comparers;
using MitaNex.Mobile.Models.Domain.Forms;
using Microsoft.Maui.Controls;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace MitaNex.Mobile.Converters
{
    public class CascadingMultiSelectConverter : IValueConverter
    {
        private List<Guid> OptionReferenceIds;
        public CascadingMultiSelectConverter(List<Guid> optionReferenceIds)
        {
            this.OptionReferenceIds = optionReferenceIds;
        }

        public string ConvertOptions(List<SelectOption> options)
        {
            if (options is not null)
            {
                // Options missing from OptionReferenceIds are dropped, so a non-empty input can
                // still give an empty string. The constructor list must be non-null, or Contains
                // throws here.
                var list = options.Where(o => OptionReferenceIds.Contains(o.ReferenceID))
                        .Select(o => o.Title)
                        .OrderBy(o => o, new AlphanumericComparer());

                return string.Join(", ", list.ToArray());
            }

            return string.Empty;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string retVal = string.Empty;
            if (value != null)
            {
                List<SelectOption> selected = (List<SelectOption>)value;
                if (selected != null && selected.Any())
                {
                    retVal = ConvertOptions(selected);
                    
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
