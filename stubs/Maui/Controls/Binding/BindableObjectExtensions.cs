// Stand-in for MAUI: SetBinding(property, "path") from code.
namespace Microsoft.Maui.Controls;

public static class BindableObjectExtensions
{
    public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default,
        IValueConverter converter = null, string stringFormat = null)
    {
        self.SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));
    }
}
