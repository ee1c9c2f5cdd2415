// Stand-in for MAUI: AbsoluteLayout, children placed by bounds (proportional or absolute) given as attached properties.
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace Microsoft.Maui.Controls;

public class AbsoluteLayout : Layout
{
    public static readonly BindableProperty LayoutBoundsProperty = BindableProperty.CreateAttached("LayoutBounds", typeof(Rect), typeof(AbsoluteLayout), new Rect(0, 0, -1, -1));

    public static readonly BindableProperty LayoutFlagsProperty = BindableProperty.CreateAttached("LayoutFlags", typeof(AbsoluteLayoutFlags), typeof(AbsoluteLayout), AbsoluteLayoutFlags.None);

    public static double AutoSize => -1;

    public static Rect GetLayoutBounds(BindableObject bindable) => (Rect)bindable.GetValue(LayoutBoundsProperty);

    public static void SetLayoutBounds(BindableObject bindable, Rect bounds) => bindable.SetValue(LayoutBoundsProperty, bounds);

    public static AbsoluteLayoutFlags GetLayoutFlags(BindableObject bindable) => (AbsoluteLayoutFlags)bindable.GetValue(LayoutFlagsProperty);

    public static void SetLayoutFlags(BindableObject bindable, AbsoluteLayoutFlags flags) => bindable.SetValue(LayoutFlagsProperty, flags);
}
