// Stand-in for MAUI: {x:Reference Name}, the object of that x:Name in the current name scope (or the scopes around a template).
namespace Microsoft.Maui.Controls.Xaml;

[ContentProperty(nameof(Name))]
public sealed class ReferenceExtension : IMarkupExtension
{
    public string Name { get; set; }

    public object ProvideValue(IServiceProvider serviceProvider)
    {
        var context = XamlValueContext.From(serviceProvider);
        if (Name == null)
        {
            throw context.Error("x:Reference needs a Name.");
        }
        return context.FindByName(Name);
    }
}
