// Stand-in for MAUI: {StaticResource Key}, a resource looked up once, at load: in the resources of the objects being built
// around the value (innermost first), then in Application.Current's resources. A missing key is an error.
namespace Microsoft.Maui.Controls.Xaml;

[ContentProperty(nameof(Key))]
public sealed class StaticResourceExtension : IMarkupExtension
{
    public string Key { get; set; }

    public object ProvideValue(IServiceProvider serviceProvider)
    {
        var context = XamlValueContext.From(serviceProvider);
        if (Key == null)
        {
            throw context.Error("StaticResource needs a Key.");
        }
        return context.FindResource(Key);
    }
}
