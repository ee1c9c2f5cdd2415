// Stand-in for MAUI: ColumnDefinition, the width of a grid column.
namespace Microsoft.Maui.Controls;

public sealed class ColumnDefinition : BindableObject
{
    public static readonly BindableProperty WidthProperty = BindableProperty.Create(nameof(Width), typeof(GridLength), typeof(ColumnDefinition), GridLength.Star);

    public ColumnDefinition()
    {
    }

    public ColumnDefinition(GridLength width)
    {
        Width = width;
    }

    public GridLength Width
    {
        get => (GridLength)GetValue(WidthProperty);
        set => SetValue(WidthProperty, value);
    }
}
