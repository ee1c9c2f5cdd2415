// Stand-in for MAUI: IViewHandler, the handler of a view.
namespace Microsoft.Maui;

public interface IViewHandler : IElementHandler
{
}
