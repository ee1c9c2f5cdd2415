// Stand-in for MAUI: PropertyMapper, an ordered set of keyed actions (chained after the mappers it extends).
namespace Microsoft.Maui;

public class PropertyMapper<TVirtualView, TViewHandler> : IPropertyMapper<TVirtualView, TViewHandler>
    where TVirtualView : IElement
    where TViewHandler : IElementHandler
{
    private readonly IPropertyMapper[] _chained;
    private readonly List<string> _keys = new();
    private readonly Dictionary<string, Action<IElementHandler, IElement>> _actions = new();

    public PropertyMapper(params IPropertyMapper[] chained)
    {
        _chained = chained ?? Array.Empty<IPropertyMapper>();
    }

    public Action<TViewHandler, TVirtualView> this[string key]
    {
        set => Add(key, value);
    }

    public void Add(string key, Action<TViewHandler, TVirtualView> action)
    {
        if (!_actions.ContainsKey(key))
        {
            _keys.Add(key);
        }
        _actions[key] = (handler, view) =>
        {
            // A handler or view of another type makes the action do nothing here, while MAUI
            // instead runs the chained mapper's action for that key.
            if (handler is TViewHandler typedHandler && view is TVirtualView typedView)
            {
                action(typedHandler, typedView);
            }
        };
    }

    public Action<IElementHandler, IElement> GetProperty(string key)
    {
        if (_actions.TryGetValue(key, out var action))
        {
            return action;
        }
        foreach (var chained in _chained.Reverse())
        {
            if (chained.GetProperty(key) is { } found)
            {
                return found;
            }
        }
        return null;
    }

    public IEnumerable<string> GetKeys() => _chained.SelectMany(c => c.GetKeys()).Concat(_keys).Distinct();

    public void UpdateProperties(IElementHandler handler, IElement virtualView)
    {
        foreach (var key in GetKeys().ToList())
        {
            UpdateProperty(handler, virtualView, key);
        }
    }

    public void UpdateProperty(IElementHandler handler, IElement virtualView, string property)
    {
        GetProperty(property)?.Invoke(handler, virtualView);
    }
}
