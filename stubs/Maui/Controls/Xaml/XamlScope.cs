// Stand-in for MAUI: a name scope being filled by the loader (the file's root, or one instance of a template) and the scopes around it.
using Microsoft.Maui.Controls.Internals;

namespace Microsoft.Maui.Controls.Xaml;

internal sealed class XamlScope
{
    public XamlScope(INameScope nameScope, XamlScope outer)
    {
        NameScope = nameScope;
        Outer = outer;
    }

    public INameScope NameScope { get; }

    public XamlScope Outer { get; }

    public object Find(string name)
    {
        for (var scope = this; scope != null; scope = scope.Outer)
        {
            if (scope.NameScope.FindByName(name) is { } found)
            {
                return found;
            }
        }
        return null;
    }
}
