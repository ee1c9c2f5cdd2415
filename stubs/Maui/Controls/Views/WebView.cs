// Stand-in for MAUI: WebView, shows a web page (nothing is loaded headlessly).
namespace Microsoft.Maui.Controls;

public class WebView : View, IWebView
{
    public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(WebViewSource), typeof(WebView), null);

    public WebViewSource Source
    {
        get => (WebViewSource)GetValue(SourceProperty);
        set => SetValue(SourceProperty, value);
    }
}
