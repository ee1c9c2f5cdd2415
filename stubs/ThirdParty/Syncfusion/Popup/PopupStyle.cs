// Stand-in for Syncfusion.Maui.Popup: PopupStyle, the look of a popup's body and of the overlay behind it.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Syncfusion.Maui.Popup;

/// <summary>
/// Popup look kept as bindable properties on an Element, so bindings and styles apply to them. The
/// values are only held here, and nothing draws a popup or overlay.
/// </summary>
public class PopupStyle : Element
{
    public static readonly BindableProperty MessageBackgroundProperty = BindableProperty.Create(nameof(MessageBackground), typeof(Brush), typeof(PopupStyle), null);

    public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(double), typeof(PopupStyle), 0d);

    public static readonly BindableProperty HasShadowProperty = BindableProperty.Create(nameof(HasShadow), typeof(bool), typeof(PopupStyle), false);

    public static readonly BindableProperty OverlayColorProperty = BindableProperty.Create(nameof(OverlayColor), typeof(Color), typeof(PopupStyle), null);

    public static readonly BindableProperty StrokeThicknessProperty = BindableProperty.Create(nameof(StrokeThickness), typeof(double), typeof(PopupStyle), 0d);

    public Brush MessageBackground
    {
        get => (Brush)GetValue(MessageBackgroundProperty);
        set => SetValue(MessageBackgroundProperty, value);
    }

    public double CornerRadius
    {
        get => (double)GetValue(CornerRadiusProperty);
        set => SetValue(CornerRadiusProperty, value);
    }

    public bool HasShadow
    {
        get => (bool)GetValue(HasShadowProperty);
        set => SetValue(HasShadowProperty, value);
    }

    public Color OverlayColor
    {
        get => (Color)GetValue(OverlayColorProperty);
        set => SetValue(OverlayColorProperty, value);
    }

    public double StrokeThickness
    {
        get => (double)GetValue(StrokeThicknessProperty);
        set => SetValue(StrokeThicknessProperty, value);
    }
}
