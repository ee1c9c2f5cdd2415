// Stand-in for MAUI: the key that lets the owner of a read-only bindable property set it.
namespace Microsoft.Maui.Controls;

public sealed class BindablePropertyKey
{
    internal BindablePropertyKey(BindableProperty property)
    {
        BindableProperty = property;
    }

    public BindableProperty BindableProperty { get; }
}
