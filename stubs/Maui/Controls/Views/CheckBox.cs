// Stand-in for MAUI: CheckBox, a checked/unchecked box.
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls;

public class CheckBox : View
{
    public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(CheckBox), false, BindingMode.TwoWay,
        propertyChanged: (b, o, n) => ((CheckBox)b).CheckedChanged?.Invoke(b, new CheckedChangedEventArgs((bool)n)));

    public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(CheckBox), null);

    public event EventHandler<CheckedChangedEventArgs> CheckedChanged;

    public bool IsChecked
    {
        get => (bool)GetValue(IsCheckedProperty);
        set => SetValue(IsCheckedProperty, value);
    }

    public Color Color
    {
        get => (Color)GetValue(ColorProperty);
        set => SetValue(ColorProperty, value);
    }
}

public class CheckedChangedEventArgs : EventArgs
{
    public CheckedChangedEventArgs(bool value)
    {
        Value = value;
    }

    public bool Value { get; }
}
