// Stand-in for MAUI: View, a visual element placed in a layout, with margin, alignment options and gesture recognizers.
namespace Microsoft.Maui.Controls;

public class View : VisualElement
{
    public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View), default(Thickness));

    public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);

    public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);

    private readonly ObservableList<IGestureRecognizer> _gestureRecognizers = new();

    public View()
    {
        _gestureRecognizers.Added += (gesture, _) =>
        {
            if (gesture is Element element)
            {
                AddLogicalChild(element);
            }
        };
        _gestureRecognizers.Removed += (gesture, _) =>
        {
            if (gesture is Element element)
            {
                RemoveLogicalChild(element);
            }
        };
    }

    public Thickness Margin
    {
        get => (Thickness)GetValue(MarginProperty);
        set => SetValue(MarginProperty, value);
    }

    public LayoutOptions HorizontalOptions
    {
        get => (LayoutOptions)GetValue(HorizontalOptionsProperty);
        set => SetValue(HorizontalOptionsProperty, value);
    }

    public LayoutOptions VerticalOptions
    {
        get => (LayoutOptions)GetValue(VerticalOptionsProperty);
        set => SetValue(VerticalOptionsProperty, value);
    }

    public IList<IGestureRecognizer> GestureRecognizers => _gestureRecognizers;
}
