// Stand-in for MAUI: the handler registrations of an app (which handler a view type gets).
namespace Microsoft.Maui.Hosting;

public interface IMauiHandlersCollection
{
    IMauiHandlersCollection AddHandler(Type viewType, Type handlerType);

    IMauiHandlersCollection AddHandler<TType, TTypeRender>()
        where TType : IElement
        where TTypeRender : IElementHandler;
}
