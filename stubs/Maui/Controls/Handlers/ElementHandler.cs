// Stand-in for MAUI: ElementHandler, creates the platform view for a virtual view and runs its mapper against it.
namespace Microsoft.Maui.Handlers;

public abstract class ElementHandler : IElementHandler
{
    private readonly IPropertyMapper _mapper;

    protected ElementHandler(IPropertyMapper mapper)
    {
        _mapper = mapper ?? throw new ArgumentNullException(nameof(mapper));
    }

    public object PlatformView { get; private set; }

    public IElement VirtualView { get; private set; }

    /// <summary>
    /// Unlike MAUI, this accepts a null view and never sets the view's Handler to this handler.
    /// </summary>
    public virtual void SetVirtualView(IElement view)
    {
        if (PlatformView == null)
        {
            PlatformView = CreatePlatformElement();
            ConnectHandler(PlatformView);
        }
        VirtualView = view;
        _mapper.UpdateProperties(this, view);
    }

    public void DisconnectHandler()
    {
        if (PlatformView != null)
        {
            DisconnectHandler(PlatformView);
        }
        VirtualView = null;
    }

    private protected abstract object CreatePlatformElement();

    private protected virtual void ConnectHandler(object platformView)
    {
    }

    private protected virtual void DisconnectHandler(object platformView)
    {
    }
}
