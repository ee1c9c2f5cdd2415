// Stand-in for MAUI: what the XAML loader knows about one file being loaded (its path, root object and assembly).
using System.Reflection;
using System.Xml;

namespace Microsoft.Maui.Controls.Xaml;

internal sealed class XamlFile
{
    public XamlFile(string path, object root, Assembly assembly)
    {
        Path = path;
        Root = root;
        Assembly = assembly;
    }

    public string Path { get; }

    public object Root { get; }

    public Assembly Assembly { get; }

    public XamlParseException Error(IXmlLineInfo lineInfo, string message, Exception innerException = null)
    {
        return new XamlParseException(Path, lineInfo, message, innerException);
    }
}
