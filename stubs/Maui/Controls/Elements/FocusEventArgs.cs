// Stand-in for MAUI: the element that gained or lost focus.
namespace Microsoft.Maui.Controls;

public class FocusEventArgs : EventArgs
{
    public FocusEventArgs(VisualElement visualElement, bool isFocused)
    {
        VisualElement = visualElement;
        IsFocused = isFocused;
    }

    public VisualElement VisualElement { get; }

    public bool IsFocused { get; }
}
