// Stand-in for MAUI: [assembly: XamlResourceId], ties an embedded .xaml resource to its path and x:Class type.
namespace Microsoft.Maui.Controls.Xaml;

[AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = true)]
public sealed class XamlResourceIdAttribute : Attribute
{
    public XamlResourceIdAttribute(string resourceId, string path, Type type)
    {
        ResourceId = resourceId;
        Path = path;
        Type = type;
    }

    public string ResourceId { get; set; }

    public string Path { get; set; }

    public Type Type { get; set; }
}
