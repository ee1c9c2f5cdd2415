// Stand-in for MAUI: reads a GridLength from XAML text ("Auto", "*", "2*", "40").
using System.ComponentModel;
using System.Globalization;

namespace Microsoft.Maui.Converters;

public sealed class GridLengthTypeConverter : TypeConverter
{
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string);

    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
        return value is string text ? Parse(text) : base.ConvertFrom(context, culture, value);
    }

    internal static GridLength Parse(string text)
    {
        var trimmed = text.Trim();
        if (trimmed.Equals("auto", StringComparison.OrdinalIgnoreCase))
        {
            return GridLength.Auto;
        }
        if (trimmed.EndsWith('*'))
        {
            var factor = trimmed[..^1].Trim();
            return new GridLength(factor.Length == 0 ? 1 : double.Parse(factor, NumberStyles.Float, CultureInfo.InvariantCulture), GridUnitType.Star);
        }
        return new GridLength(double.Parse(trimmed, NumberStyles.Float, CultureInfo.InvariantCulture));
    }
}
