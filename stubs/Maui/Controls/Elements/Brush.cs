// Stand-in for MAUI: Brush, a background paint (only solid colours are used).
using System.ComponentModel;
using System.Globalization;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls;

[TypeConverter(typeof(BrushTypeConverter))]
public abstract class Brush : Element
{
    /// <summary>
    /// Gives null here, while MAUI's Brush.Default is a SolidColorBrush with no colour.
    /// </summary>
    public static Brush Default => null;

    public static implicit operator Brush(Color color) => color == null ? null : new SolidColorBrush(color);
}

public sealed class BrushTypeConverter : TypeConverter
{
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string) || sourceType == typeof(Color);

    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
        return value switch
        {
            Color color => new SolidColorBrush(color),
            string text => new SolidColorBrush((Color)TypeDescriptor.GetConverter(typeof(Color)).ConvertFromInvariantString(text.Trim())),
            _ => base.ConvertFrom(context, culture, value),
        };
    }
}
