// Stand-in for MAUI's XAML source generator: what one .xaml declares for its code-behind (x:Class, root type, x:Name fields).
using System.Xml;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Text;

namespace MitaNex.XamlGenerator;

/// <summary>
/// Collects diagnostics instead of throwing. Unreadable text or malformed XML gives a single
/// InvalidXaml, and a root without x:Class stops with nothing else read. Elements in mc:Ignorable
/// or markup-compatibility namespaces are skipped together with their subtrees. x:Name is recorded
/// on object elements only, not on property elements, x:Arguments, or anything inside DataTemplate
/// or ControlTemplate. Each name must be a valid C# identifier and used once among those.
/// x:FieldModifier maps case-insensitively to an access keyword, private by default. A type
/// argument with an undeclared prefix drops its element. Locations turn 1-based line and column
/// into a span clamped to the line, or a file-level location when the line is out of range.
/// </summary>
internal sealed class XamlFile
{
    public const string XamlNamespace = "http://schemas.microsoft.com/winfx/2009/xaml";
    private const string MarkupCompatibilityNamespace = "http://schemas.openxmlformats.org/markup-compatibility/2006";

    private readonly SourceText _text;
    private readonly HashSet<string> _ignorableNamespaces = new();

    private XamlFile(string path, string logicalName, SourceText text)
    {
        Path = path;
        LogicalName = logicalName;
        _text = text;
    }

    public string Path { get; }

    public string LogicalName { get; }

    public string ClassName { get; private set; }

    public XamlTypeReference Root { get; private set; }

    public List<XamlNamedElement> NamedElements { get; } = new();

    public List<Diagnostic> Diagnostics { get; } = new();

    public static XamlFile Parse(string path, string logicalName, SourceText text)
    {
        var file = new XamlFile(path, logicalName, text);
        if (text == null)
        {
            file.Diagnostics.Add(Diagnostic.Create(XamlDiagnostics.InvalidXaml, Location.Create(path, default, default), "The file cannot be read"));
            return file;
        }

        XDocument document;
        try
        {
            document = XDocument.Parse(text.ToString(), LoadOptions.SetLineInfo);
        }
        catch (XmlException ex)
        {
            file.Report(XamlDiagnostics.InvalidXaml, ex.LineNumber, ex.LinePosition, ex.Message);
            return file;
        }

        var root = document.Root;
        file.ClassName = (string)root.Attribute(XName.Get("Class", XamlNamespace));
        if (string.IsNullOrWhiteSpace(file.ClassName))
        {
            return file;
        }

        file.ReadIgnorable(root);
        file.Root = file.ReadType(root);
        if (file.Root != null)
        {
            file.Visit(root, false, new HashSet<string>());
        }

        return file;
    }

    public Location GetLocation(int line, int column)
    {
        if (line <= 0 || line > _text.Lines.Count)
        {
            return Location.Create(Path, default, default);
        }

        var position = new LinePosition(line - 1, Math.Max(column - 1, 0));
        var start = Math.Min(_text.Lines[line - 1].Start + position.Character, _text.Lines[line - 1].End);
        return Location.Create(Path, new TextSpan(start, 0), new LinePositionSpan(position, position));
    }

    private void Report(DiagnosticDescriptor descriptor, int line, int column, params object[] args)
    {
        Diagnostics.Add(Diagnostic.Create(descriptor, GetLocation(line, column), args));
    }

    private void Report(DiagnosticDescriptor descriptor, XObject node, params object[] args)
    {
        var info = (IXmlLineInfo)node;
        Report(descriptor, info.LineNumber, info.LinePosition, args);
    }

    private void ReadIgnorable(XElement root)
    {
        var ignorable = (string)root.Attribute(XName.Get("Ignorable", MarkupCompatibilityNamespace));
        if (ignorable == null)
        {
            return;
        }

        foreach (var prefix in ignorable.Split(new[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
        {
            var ns = root.GetNamespaceOfPrefix(prefix);
            if (ns != null)
            {
                _ignorableNamespaces.Add(ns.NamespaceName);
            }
        }
    }

    private void Visit(XElement element, bool inTemplate, HashSet<string> names)
    {
        var ns = element.Name.NamespaceName;
        if (_ignorableNamespaces.Contains(ns) || ns == MarkupCompatibilityNamespace)
        {
            return;
        }

        var localName = element.Name.LocalName;
        var isPropertyElement = localName.IndexOf('.') >= 0;
        var isArguments = ns == XamlNamespace && localName == "Arguments";
        if (!isPropertyElement && !isArguments)
        {
            var name = element.Attribute(XName.Get("Name", XamlNamespace));
            if (name != null && !inTemplate)
            {
                AddNamedElement(element, name, names);
            }

            inTemplate |= localName is "DataTemplate" or "ControlTemplate";
        }

        foreach (var child in element.Elements())
        {
            Visit(child, inTemplate, names);
        }
    }

    private void AddNamedElement(XElement element, XAttribute nameAttribute, HashSet<string> names)
    {
        var name = nameAttribute.Value.Trim();
        if (!SyntaxFacts.IsValidIdentifier(name))
        {
            Report(XamlDiagnostics.InvalidName, nameAttribute, $"x:Name '{name}' is not a valid field name");
            return;
        }

        if (!names.Add(name))
        {
            Report(XamlDiagnostics.InvalidName, nameAttribute, $"x:Name '{name}' is used more than once");
            return;
        }

        var type = ReadType(element);
        if (type != null)
        {
            var modifier = (string)element.Attribute(XName.Get("FieldModifier", XamlNamespace));
            NamedElements.Add(new XamlNamedElement(name, ToAccessModifier(modifier), type));
        }
    }

    private static string ToAccessModifier(string fieldModifier)
    {
        switch (fieldModifier?.Trim().ToLowerInvariant())
        {
            case "public":
                return "public";
            case "protected":
                return "protected";
            case "internal":
            case "notpublic":
                return "internal";
            default:
                return "private";
        }
    }

    private XamlTypeReference ReadType(XElement element)
    {
        var info = (IXmlLineInfo)element;
        var typeArguments = new List<XamlTypeReference>();
        var typeArgumentsAttribute = element.Attribute(XName.Get("TypeArguments", XamlNamespace));
        if (typeArgumentsAttribute != null)
        {
            foreach (var argument in typeArgumentsAttribute.Value.Split(','))
            {
                var argumentType = ReadTypeName(element, argument.Trim(), typeArgumentsAttribute);
                if (argumentType == null)
                {
                    return null;
                }

                typeArguments.Add(argumentType);
            }
        }

        return new XamlTypeReference(element.Name.NamespaceName, element.Name.LocalName, typeArguments, info.LineNumber, info.LinePosition);
    }

    private XamlTypeReference ReadTypeName(XElement scope, string qualifiedName, XAttribute source)
    {
        var colon = qualifiedName.IndexOf(':');
        var prefix = colon < 0 ? string.Empty : qualifiedName.Substring(0, colon);
        var name = qualifiedName.Substring(colon + 1);
        var ns = prefix.Length == 0 ? scope.GetDefaultNamespace() : scope.GetNamespaceOfPrefix(prefix);
        if (ns == null || name.Length == 0)
        {
            Report(XamlDiagnostics.InvalidXaml, source, $"x:TypeArguments '{qualifiedName}' has an undeclared prefix");
            return null;
        }

        var info = (IXmlLineInfo)source;
        return new XamlTypeReference(ns.NamespaceName, name, Array.Empty<XamlTypeReference>(), info.LineNumber, info.LinePosition);
    }
}
