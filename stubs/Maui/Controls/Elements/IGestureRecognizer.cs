// Stand-in for MAUI: a gesture recognizer attached to a view.
namespace Microsoft.Maui.Controls;

public interface IGestureRecognizer
{
}
