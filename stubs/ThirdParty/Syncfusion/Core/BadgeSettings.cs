// Stand-in for Syncfusion.Maui.Core: BadgeSettings, the look of a badge (its bindings see the badge view's binding context).
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Syncfusion.Maui.Core;

/// <summary>
/// Badge look kept as bindable properties on an Element, so bindings and styles apply to them. The
/// values are only held here, and nothing draws a badge.
/// </summary>
public class BadgeSettings : Element
{
    public static readonly BindableProperty BackgroundProperty = BindableProperty.Create(nameof(Background), typeof(Brush), typeof(BadgeSettings), null);

    public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(BadgeSettings), null);

    public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(BadgeSettings), 12d);

    public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(BadgePosition), typeof(BadgeSettings), BadgePosition.TopRight);

    public static readonly BindableProperty TypeProperty = BindableProperty.Create(nameof(Type), typeof(BadgeType), typeof(BadgeSettings), BadgeType.None);

    public Brush Background
    {
        get => (Brush)GetValue(BackgroundProperty);
        set => SetValue(BackgroundProperty, value);
    }

    public Color TextColor
    {
        get => (Color)GetValue(TextColorProperty);
        set => SetValue(TextColorProperty, value);
    }

    public double FontSize
    {
        get => (double)GetValue(FontSizeProperty);
        set => SetValue(FontSizeProperty, value);
    }

    public BadgePosition Position
    {
        get => (BadgePosition)GetValue(PositionProperty);
        set => SetValue(PositionProperty, value);
    }

    public BadgeType Type
    {
        get => (BadgeType)GetValue(TypeProperty);
        set => SetValue(TypeProperty, value);
    }
}
