// Stand-in for MAUI's XAML source generator: an element with an x:Name that becomes a field.
namespace MitaNex.XamlGenerator;

internal sealed class XamlNamedElement
{
    public XamlNamedElement(string name, string modifier, XamlTypeReference type)
    {
        Name = name;
        Modifier = modifier;
        Type = type;
    }

    public string Name { get; }

    public string Modifier { get; }

    public XamlTypeReference Type { get; }
}
