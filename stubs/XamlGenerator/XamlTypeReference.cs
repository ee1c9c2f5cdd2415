// Stand-in for MAUI's XAML source generator: a type named by a XAML element, before it is resolved.
namespace MitaNex.XamlGenerator;

internal sealed class XamlTypeReference
{
    public XamlTypeReference(string namespaceUri, string name, IReadOnlyList<XamlTypeReference> typeArguments, int line, int column)
    {
        NamespaceUri = namespaceUri;
        Name = name;
        TypeArguments = typeArguments;
        Line = line;
        Column = column;
    }

    public string NamespaceUri { get; }

    public string Name { get; }

    public IReadOnlyList<XamlTypeReference> TypeArguments { get; }

    public int Line { get; }

    public int Column { get; }

    public override string ToString()
    {
        var text = "{" + NamespaceUri + "}" + Name;
        return TypeArguments.Count == 0 ? text : text + "(" + string.Join(", ", TypeArguments) + ")";
    }
}
