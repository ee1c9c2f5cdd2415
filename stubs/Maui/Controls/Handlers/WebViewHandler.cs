// Stand-in for MAUI: WebViewHandler, a WebView over an Android view (nothing is loaded headlessly).
namespace Microsoft.Maui.Handlers;

public interface IWebViewHandler : IViewHandler
{
    new IWebView VirtualView { get; }

    new Android.Views.View PlatformView { get; }
}

public class WebViewHandler : ViewHandler<IWebView, Android.Views.View>, IWebViewHandler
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

    protected override Android.Views.View CreatePlatformView() => new(Android.App.Application.Context);
}
