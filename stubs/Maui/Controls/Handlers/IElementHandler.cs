// Stand-in for MAUI: IElementHandler, the bridge between a virtual view and its platform view.
namespace Microsoft.Maui;

public interface IElementHandler
{
    object PlatformView { get; }

    IElement VirtualView { get; }

    void SetVirtualView(IElement view);

    void DisconnectHandler();
}
