// Stand-in for MAUI: XamlParseException, a XAML file that cannot be loaded (names the file and the line:column).
using System.Xml;

namespace Microsoft.Maui.Controls.Xaml;

public class XamlParseException : Exception
{
    internal XamlParseException(string path, IXmlLineInfo xmlInfo, string message, Exception innerException = null)
        : base(Format(path, xmlInfo, message), innerException)
    {
        XmlInfo = xmlInfo;
    }

    public IXmlLineInfo XmlInfo { get; }

    /// <summary>
    /// Prefixes the file path and line:column; MAUI's own message begins "Position line:column."
    /// and names no path.
    /// </summary>
    private static string Format(string path, IXmlLineInfo xmlInfo, string message)
    {
        return xmlInfo != null && xmlInfo.HasLineInfo()
            ? $"{path}:{xmlInfo.LineNumber}:{xmlInfo.LinePosition}: {message}"
            : $"{path}: {message}";
    }
}
