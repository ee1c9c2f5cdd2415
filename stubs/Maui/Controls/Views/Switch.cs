// Stand-in for MAUI: Switch, an on/off toggle.
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls;

public class Switch : View
{
    public static readonly BindableProperty IsToggledProperty = BindableProperty.Create(nameof(IsToggled), typeof(bool), typeof(Switch), false, BindingMode.TwoWay,
        propertyChanged: (b, o, n) => ((Switch)b).Toggled?.Invoke(b, new ToggledEventArgs((bool)n)));

    public event EventHandler<ToggledEventArgs> Toggled;

    public bool IsToggled
    {
        get => (bool)GetValue(IsToggledProperty);
        set => SetValue(IsToggledProperty, value);
    }
}

public class ToggledEventArgs : EventArgs
{
    public ToggledEventArgs(bool value)
    {
        Value = value;
    }

    public bool Value { get; }
}
