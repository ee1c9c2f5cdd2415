// Stand-in for MAUI: GestureRecognizer, the base of gestures attached to a view (it gets the view's binding context).
namespace Microsoft.Maui.Controls;

public class GestureRecognizer : Element, IGestureRecognizer
{
}
