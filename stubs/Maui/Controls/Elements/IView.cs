// Stand-in for MAUI: the view interface handlers see.
namespace Microsoft.Maui;

public interface IView : IElement
{
}
