// Stand-in for MAUI: IPropertyMapper, the named actions a handler runs against its virtual view.
namespace Microsoft.Maui;

public interface IPropertyMapper
{
    Action<IElementHandler, IElement> GetProperty(string key);

    IEnumerable<string> GetKeys();

    void UpdateProperties(IElementHandler handler, IElement virtualView);

    void UpdateProperty(IElementHandler handler, IElement virtualView, string property);
}

public interface IPropertyMapper<out TVirtualView, out TViewHandler> : IPropertyMapper
    where TVirtualView : IElement
    where TViewHandler : IElementHandler
{
    void Add(string key, Action<TViewHandler, TVirtualView> action);
}
