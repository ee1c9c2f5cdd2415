// Stand-in for MAUI: reads a list of strings from XAML text ("iOS, Android").
using System.ComponentModel;
using System.Globalization;

namespace Microsoft.Maui.Controls;

public sealed class ListStringTypeConverter : TypeConverter
{
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string);

    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
        return value is string text
            ? text.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList()
            : base.ConvertFrom(context, culture, value);
    }
}
