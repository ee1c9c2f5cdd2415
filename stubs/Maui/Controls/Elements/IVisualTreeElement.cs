// Stand-in for MAUI: the visual tree as a host walks it (children in display order, parent).
namespace Microsoft.Maui;

public interface IVisualTreeElement
{
    IReadOnlyList<IVisualTreeElement> GetVisualChildren();

    IVisualTreeElement GetVisualParent();
}
