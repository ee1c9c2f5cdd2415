// Stand-in for MAUI: FormattedString, text made of spans.
using System.ComponentModel;
using System.Globalization;

namespace Microsoft.Maui.Controls;

[ContentProperty(nameof(Spans))]
[TypeConverter(typeof(FormattedStringConverter))]
public class FormattedString : Element
{
    private readonly ObservableList<Span> _spans = new();

    public FormattedString()
    {
        _spans.Added += (span, index) => InsertLogicalChild(index, span);
        _spans.Removed += (span, _) => RemoveLogicalChild(span);
    }

    public IList<Span> Spans => _spans;

    public static implicit operator FormattedString(string text) => new() { Spans = { new Span { Text = text } } };

    public static explicit operator string(FormattedString formatted) => formatted?.ToString();

    public override string ToString() => string.Concat(_spans.Select(s => s.Text));
}

public sealed class FormattedStringConverter : TypeConverter
{
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string);

    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
        return value is string text ? (FormattedString)text : base.ConvertFrom(context, culture, value);
    }
}
