// Stand-in for MAUI: the customization hooks apps add to a handler's mapper.
namespace Microsoft.Maui;

public static class PropertyMapperExtensions
{
    public static void AppendToMapping<TVirtualView, TViewHandler>(this IPropertyMapper<TVirtualView, TViewHandler> propertyMapper, string key,
        Action<TViewHandler, TVirtualView> method)
        where TVirtualView : IElement
        where TViewHandler : IElementHandler
    {
        var existing = propertyMapper.GetProperty(key);
        propertyMapper.Add(key, (handler, view) =>
        {
            existing?.Invoke(handler, view);
            method(handler, view);
        });
    }

    public static void PrependToMapping<TVirtualView, TViewHandler>(this IPropertyMapper<TVirtualView, TViewHandler> propertyMapper, string key,
        Action<TViewHandler, TVirtualView> method)
        where TVirtualView : IElement
        where TViewHandler : IElementHandler
    {
        var existing = propertyMapper.GetProperty(key);
        propertyMapper.Add(key, (handler, view) =>
        {
            method(handler, view);
            existing?.Invoke(handler, view);
        });
    }
}
