// Stand-in for MAUI: which handler a view gets (the app's registrations first, then the built-in ones).
using Microsoft.Maui.Handlers;

namespace Microsoft.Maui.Controls;

internal static class HandlerRegistry
{
    private static readonly Dictionary<Type, Type> _registered = new();

    /// <summary>
    /// There are only six built-in handlers here, while MAUI has one for every built-in control, so
    /// other unregistered views get null.
    /// </summary>
    private static readonly (Type View, Type Handler)[] _builtIn =
    {
        (typeof(SearchBar), typeof(SearchBarHandler)),
        (typeof(Entry), typeof(EntryHandler)),
        (typeof(Editor), typeof(EditorHandler)),
        (typeof(WebView), typeof(WebViewHandler)),
        (typeof(DatePicker), typeof(DatePickerHandler)),
        (typeof(TimePicker), typeof(TimePickerHandler)),
    };

    public static void Register(Type viewType, Type handlerType)
    {
        lock (_registered)
        {
            _registered[viewType] = handlerType;
        }
    }

    public static IViewHandler CreateHandler(VisualElement view)
    {
        for (var type = view.GetType(); type != null; type = type.BaseType)
        {
            Type handlerType;
            lock (_registered)
            {
                _registered.TryGetValue(type, out handlerType);
            }
            handlerType ??= _builtIn.FirstOrDefault(b => b.View == type).Handler;
            if (handlerType != null)
            {
                return (IViewHandler)Activator.CreateInstance(handlerType);
            }
        }
        return null;
    }
}
