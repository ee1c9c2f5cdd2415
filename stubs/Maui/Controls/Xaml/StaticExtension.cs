// Stand-in for MAUI: {x:Static prefix:Type.Member}, the value of a static field, constant or property.
using System.Reflection;

namespace Microsoft.Maui.Controls.Xaml;

/// <summary>
/// Splits Member at its last dot and reads that public static field or property from the resolved
/// type, inherited ones included.
/// </summary>
[ContentProperty(nameof(Member))]
public sealed class StaticExtension : IMarkupExtension
{
    public string Member { get; set; }

    public object ProvideValue(IServiceProvider serviceProvider)
    {
        var context = XamlValueContext.From(serviceProvider);
        var dot = Member?.LastIndexOf('.') ?? -1;
        if (dot <= 0)
        {
            throw context.Error($"x:Static needs a Type.Member, not \"{Member}\".");
        }
        var type = context.Resolve(Member[..dot]);
        var name = Member[(dot + 1)..];
        const BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;
        if (type.GetField(name, flags) is { } field)
        {
            return field.GetValue(null);
        }
        if (type.GetProperty(name, flags) is { } property)
        {
            return property.GetValue(null);
        }
        throw context.Error($"No static member {name} found on {type.FullName}.");
    }
}
