// Stand-in for MAUI: ProgressBar, progress between 0 and 1.
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls;

public class ProgressBar : View
{
    public static readonly BindableProperty ProgressProperty = BindableProperty.Create(nameof(Progress), typeof(double), typeof(ProgressBar), 0d,
        coerceValue: (b, v) => Math.Clamp((double)v, 0d, 1d));

    public static readonly BindableProperty ProgressColorProperty = BindableProperty.Create(nameof(ProgressColor), typeof(Color), typeof(ProgressBar), null);

    public double Progress
    {
        get => (double)GetValue(ProgressProperty);
        set => SetValue(ProgressProperty, value);
    }

    public Color ProgressColor
    {
        get => (Color)GetValue(ProgressColorProperty);
        set => SetValue(ProgressColorProperty, value);
    }
}
