// Stand-in for MAUI: the command parameter of a tap.
namespace Microsoft.Maui.Controls;

/// <summary>
/// Has no GetPosition, which MAUI's TappedEventArgs offers.
/// </summary>
public class TappedEventArgs : EventArgs
{
    public TappedEventArgs(object parameter)
    {
        Parameter = parameter;
    }

    public object Parameter { get; }
}
