// Stand-in for MAUI: reads a Thickness from XAML text ("10", "10,5", "1,2,3,4").
using System.ComponentModel;
using System.Globalization;

namespace Microsoft.Maui.Converters;

public sealed class ThicknessTypeConverter : TypeConverter
{
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string);

    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
        if (value is not string text)
        {
            return base.ConvertFrom(context, culture, value);
        }
        var parts = text.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(p => double.Parse(p, NumberStyles.Float, CultureInfo.InvariantCulture))
            .ToArray();
        return parts.Length switch
        {
            1 => new Thickness(parts[0]),
            2 => new Thickness(parts[0], parts[1]),
            4 => new Thickness(parts[0], parts[1], parts[2], parts[3]),
            _ => throw new FormatException($"Cannot convert \"{text}\" into a Thickness."),
        };
    }
}
