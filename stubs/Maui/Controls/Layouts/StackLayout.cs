// Stand-in for MAUI: StackLayout, children stacked vertically or horizontally.
namespace Microsoft.Maui.Controls;

public class StackLayout : StackBase
{
    public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(StackLayout), StackOrientation.Vertical);

    public StackOrientation Orientation
    {
        get => (StackOrientation)GetValue(OrientationProperty);
        set => SetValue(OrientationProperty, value);
    }
}
