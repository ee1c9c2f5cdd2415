// Stand-in for MAUI: {DynamicResource Key}, a resource the element keeps looking up as resources change.
using Microsoft.Maui.Controls.Internals;

namespace Microsoft.Maui.Controls.Xaml;

[ContentProperty(nameof(Key))]
public sealed class DynamicResourceExtension : IMarkupExtension<DynamicResource>
{
    public string Key { get; set; }

    public DynamicResource ProvideValue(IServiceProvider serviceProvider)
    {
        // Throws InvalidOperationException here, where MAUI throws XamlParseException.
        if (Key == null)
        {
            throw new InvalidOperationException("DynamicResource needs a Key.");
        }
        return new DynamicResource(Key);
    }

    object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
}
