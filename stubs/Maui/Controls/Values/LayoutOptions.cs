// Stand-in for MAUI: LayoutOptions, how a view is aligned in the space its layout gives it.
using System.ComponentModel;
using System.Globalization;

namespace Microsoft.Maui.Controls;

public enum LayoutAlignment
{
    Start,
    Center,
    End,
    Fill,
}

[TypeConverter(typeof(LayoutOptionsConverter))]
public readonly struct LayoutOptions : IEquatable<LayoutOptions>
{
    public LayoutOptions(LayoutAlignment alignment, bool expands)
    {
        Alignment = alignment;
        Expands = expands;
    }

    public static readonly LayoutOptions Start = new(LayoutAlignment.Start, false);
    public static readonly LayoutOptions Center = new(LayoutAlignment.Center, false);
    public static readonly LayoutOptions End = new(LayoutAlignment.End, false);
    public static readonly LayoutOptions Fill = new(LayoutAlignment.Fill, false);
    public static readonly LayoutOptions StartAndExpand = new(LayoutAlignment.Start, true);
    public static readonly LayoutOptions CenterAndExpand = new(LayoutAlignment.Center, true);
    public static readonly LayoutOptions EndAndExpand = new(LayoutAlignment.End, true);
    public static readonly LayoutOptions FillAndExpand = new(LayoutAlignment.Fill, true);

    public LayoutAlignment Alignment { get; }

    public bool Expands { get; }

    public bool Equals(LayoutOptions other) => Alignment == other.Alignment && Expands == other.Expands;

    public override bool Equals(object obj) => obj is LayoutOptions other && Equals(other);

    public override int GetHashCode() => HashCode.Combine(Alignment, Expands);

    public override string ToString() => Alignment + (Expands ? "AndExpand" : "");
}

public sealed class LayoutOptionsConverter : TypeConverter
{
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string);

    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
        if (value is not string text)
        {
            return base.ConvertFrom(context, culture, value);
        }
        var name = text.Trim();
        if (name.StartsWith("LayoutOptions.", StringComparison.Ordinal))
        {
            name = name["LayoutOptions.".Length..];
        }
        var expands = name.EndsWith("AndExpand", StringComparison.OrdinalIgnoreCase);
        if (expands)
        {
            name = name[..^"AndExpand".Length];
        }
        if (!Enum.TryParse<LayoutAlignment>(name, true, out var alignment))
        {
            throw new FormatException($"Cannot convert \"{text}\" into LayoutOptions.");
        }
        return new LayoutOptions(alignment, expands);
    }
}
