// Stand-in for MAUI: the run-time XAML loader's entry: parses the XAML and fills the existing root object from it.
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Maui.Controls.Internals;

namespace Microsoft.Maui.Controls.Xaml;

/// <summary>
/// XML syntax errors become XamlParseException at their line and column, and a bindable root that
/// lacks a name scope gets a new one before the tree is built.
/// </summary>
internal static class XamlLoader
{
    public static void Load(object root, string xaml, string path, Assembly assembly)
    {
        XDocument document;
        try
        {
            document = XDocument.Parse(xaml, LoadOptions.SetLineInfo);
        }
        catch (XmlException ex)
        {
            throw new XamlParseException(path, new LineInfo(ex.LineNumber, ex.LinePosition), ex.Message, ex);
        }
        var bindable = root as BindableObject;
        var nameScope = bindable == null ? null : NameScope.GetNameScope(bindable);
        if (nameScope == null)
        {
            nameScope = new NameScope();
            if (bindable != null)
            {
                NameScope.SetNameScope(bindable, nameScope);
            }
        }
        new XamlBuilder(new XamlFile(path, root, assembly), new XamlScope(nameScope, null)).BuildRoot(document.Root);
    }

    private sealed class LineInfo : IXmlLineInfo
    {
        public LineInfo(int lineNumber, int linePosition)
        {
            LineNumber = lineNumber;
            LinePosition = linePosition;
        }

        public int LineNumber { get; }

        public int LinePosition { get; }

        public bool HasLineInfo() => true;
    }
}
