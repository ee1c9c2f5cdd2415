// Stand-in for MAUI: {x:Type prefix:Name}, a type named in XAML.
namespace Microsoft.Maui.Controls.Xaml;

/// <summary>
/// Resolves TypeName through the provider's IXamlTypeResolver; without one, it throws
/// ArgumentException.
/// </summary>
[ContentProperty(nameof(TypeName))]
public sealed class TypeExtension : IMarkupExtension<Type>
{
    public string TypeName { get; set; }

    public Type ProvideValue(IServiceProvider serviceProvider)
    {
        var resolver = serviceProvider?.GetService(typeof(IXamlTypeResolver)) as IXamlTypeResolver
            ?? throw new ArgumentException("x:Type needs an IXamlTypeResolver.", nameof(serviceProvider));
        return resolver.Resolve(TypeName);
    }

    object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
}
