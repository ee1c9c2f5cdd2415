// Stand-in for MAUI: reads a Keyboard from XAML text ("Email", "Numeric", "Keyboard.Chat").
using System.ComponentModel;
using System.Globalization;

namespace Microsoft.Maui.Converters;

public sealed class KeyboardTypeConverter : TypeConverter
{
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string);

    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
        if (value is not string text)
        {
            return base.ConvertFrom(context, culture, value);
        }
        var name = text.Trim();
        if (name.StartsWith("Keyboard.", StringComparison.Ordinal))
        {
            name = name["Keyboard.".Length..];
        }
        return Keyboard.FromName(name);
    }
}
