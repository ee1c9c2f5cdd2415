// Stand-in for MAUI: RowDefinition, the height of a grid row.
namespace Microsoft.Maui.Controls;

public sealed class RowDefinition : BindableObject
{
    public static readonly BindableProperty HeightProperty = BindableProperty.Create(nameof(Height), typeof(GridLength), typeof(RowDefinition), GridLength.Star);

    public RowDefinition()
    {
    }

    public RowDefinition(GridLength height)
    {
        Height = height;
    }

    public GridLength Height
    {
        get => (GridLength)GetValue(HeightProperty);
        set => SetValue(HeightProperty, value);
    }
}
