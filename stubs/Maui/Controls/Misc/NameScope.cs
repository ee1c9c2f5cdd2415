// Stand-in for MAUI: name scopes (x:Name registrations) and finding an element by name.
using Microsoft.Maui.Controls.Internals;

namespace Microsoft.Maui.Controls.Internals
{
    /// <summary>
    /// Keeps x:Name registrations per scope in a dictionary, and registering a duplicate name
    /// throws.
    /// </summary>
    public interface INameScope
    {
        object FindByName(string name);

        void RegisterName(string name, object scopedElement);

        void UnregisterName(string name);
    }

    public class NameScope : INameScope
    {
        public static readonly BindableProperty NameScopeProperty = BindableProperty.CreateAttached("NameScope", typeof(INameScope), typeof(NameScope), null);

        private readonly Dictionary<string, object> _names = new();

        public static INameScope GetNameScope(BindableObject bindable) => (INameScope)bindable.GetValue(NameScopeProperty);

        public static void SetNameScope(BindableObject bindable, INameScope value)
        {
            if (bindable.GetValue(NameScopeProperty) == null)
            {
                bindable.SetValue(NameScopeProperty, value);
            }
        }

        object INameScope.FindByName(string name) => _names.TryGetValue(name, out var element) ? element : null;

        void INameScope.RegisterName(string name, object scopedElement)
        {
            if (_names.ContainsKey(name))
            {
                throw new ArgumentException($"An element with the name \"{name}\" already exists in this NameScope.", nameof(name));
            }
            _names[name] = scopedElement;
        }

        void INameScope.UnregisterName(string name) => _names.Remove(name);
    }
}

namespace Microsoft.Maui.Controls
{
    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name)
        {
            return element.FindByName(name) is T found ? found : default;
        }
    }
}
