// Stand-in for MAUI: [assembly: XmlnsDefinition], maps a XAML namespace URI to a CLR namespace.
namespace Microsoft.Maui.Controls;

[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
public sealed class XmlnsDefinitionAttribute : Attribute
{
    public XmlnsDefinitionAttribute(string xmlNamespace, string target)
    {
        XmlNamespace = xmlNamespace;
        Target = target;
    }

    public string XmlNamespace { get; }

    public string Target { get; }

    public string AssemblyName { get; set; }
}
