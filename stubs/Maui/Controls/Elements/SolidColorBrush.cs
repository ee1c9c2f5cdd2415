// Stand-in for MAUI: SolidColorBrush, a one-colour paint.
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls;

public class SolidColorBrush : Brush
{
    public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(SolidColorBrush), null);

    public SolidColorBrush()
    {
    }

    public SolidColorBrush(Color color)
    {
        Color = color;
    }

    public Color Color
    {
        get => (Color)GetValue(ColorProperty);
        set => SetValue(ColorProperty, value);
    }

    public override bool Equals(object obj) => obj is SolidColorBrush other && Equals(Color, other.Color);

    public override int GetHashCode() => Color?.GetHashCode() ?? 0;

    public override string ToString() => Color?.ToArgbHex() ?? "";
}
