// Stand-in for MAUI: ViewHandler<TVirtualView, TPlatformView>, a handler typed by its virtual and platform views.
namespace Microsoft.Maui.Handlers;

public abstract class ViewHandler<TVirtualView, TPlatformView> : ElementHandler, IViewHandler
    where TVirtualView : class, IView
    where TPlatformView : class
{
    protected ViewHandler(IPropertyMapper mapper)
        : base(mapper)
    {
    }

    /// <summary>
    /// Both typed properties give null when unset, while MAUI's throw InvalidOperationException.
    /// </summary>
    public new TPlatformView PlatformView => (TPlatformView)base.PlatformView;

    public new TVirtualView VirtualView => (TVirtualView)base.VirtualView;

    protected abstract TPlatformView CreatePlatformView();

    protected virtual void ConnectHandler(TPlatformView platformView)
    {
    }

    protected virtual void DisconnectHandler(TPlatformView platformView)
    {
    }

    private protected sealed override object CreatePlatformElement() => CreatePlatformView();

    private protected sealed override void ConnectHandler(object platformView) => ConnectHandler((TPlatformView)platformView);

    private protected sealed override void DisconnectHandler(object platformView) => DisconnectHandler((TPlatformView)platformView);
}
