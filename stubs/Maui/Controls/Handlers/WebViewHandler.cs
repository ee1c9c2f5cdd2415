// Stand-in for MAUI: WebViewHandler, a WebView over an Android web view (nothing is loaded headlessly).
namespace Microsoft.Maui.Handlers;

public interface IWebViewHandler : IViewHandler
{
    new IWebView VirtualView { get; }

    new Android.Webkit.WebView PlatformView { get; }
}

public class WebViewHandler : ViewHandler<IWebView, Android.Webkit.WebView>, IWebViewHandler
{
    public static IPropertyMapper<IWebView, IWebViewHandler> Mapper = new PropertyMapper<IWebView, IWebViewHandler>();

    public WebViewHandler()
        : base(Mapper)
    {
    }

    public WebViewHandler(IPropertyMapper mapper)
        : base(mapper ?? Mapper)
    {
    }

    protected override Android.Webkit.WebView CreatePlatformView() => new(Android.App.Application.Context);
}
