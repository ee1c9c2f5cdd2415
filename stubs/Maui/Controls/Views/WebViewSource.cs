// Stand-in for MAUI: where a WebView's content comes from (a URL).
using System.ComponentModel;
using System.Globalization;

namespace Microsoft.Maui.Controls;

/// <summary>
/// Only UrlWebViewSource exists here; MAUI also has HtmlWebViewSource for inline HTML.
/// </summary>
[TypeConverter(typeof(WebViewSourceTypeConverter))]
public abstract class WebViewSource : BindableObject
{
    public static implicit operator WebViewSource(string url) => new UrlWebViewSource { Url = url };

    public static implicit operator WebViewSource(Uri url) => new UrlWebViewSource { Url = url?.AbsoluteUri };
}

public class UrlWebViewSource : WebViewSource
{
    public static readonly BindableProperty UrlProperty = BindableProperty.Create(nameof(Url), typeof(string), typeof(UrlWebViewSource), null);

    public string Url
    {
        get => (string)GetValue(UrlProperty);
        set => SetValue(UrlProperty, value);
    }

    public override string ToString() => Url;
}

public sealed class WebViewSourceTypeConverter : TypeConverter
{
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string);

    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
        return value is string url ? new UrlWebViewSource { Url = url } : base.ConvertFrom(context, culture, value);
    }
}
