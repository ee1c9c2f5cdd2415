// Stand-in for MAUI: the element interface handlers see.
namespace Microsoft.Maui;

public interface IElement
{
}
