// Stand-in for MAUI: the old and new text of an input.
namespace Microsoft.Maui.Controls;

public class TextChangedEventArgs : EventArgs
{
    public TextChangedEventArgs(string oldTextValue, string newTextValue)
    {
        OldTextValue = oldTextValue;
        NewTextValue = newTextValue;
    }

    public string OldTextValue { get; }

    public string NewTextValue { get; }
}
