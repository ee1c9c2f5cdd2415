// Stand-in for MAUI: ContentView, a view wrapping one content view.
namespace Microsoft.Maui.Controls;

[ContentProperty(nameof(Content))]
public class ContentView : View
{
    public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentView), null,
        propertyChanged: (b, o, n) => ((ContentView)b).SwapChild((Element)o, (Element)n));

    public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(ContentView), default(Thickness));

    public View Content
    {
        get => (View)GetValue(ContentProperty);
        set => SetValue(ContentProperty, value);
    }

    public Thickness Padding
    {
        get => (Thickness)GetValue(PaddingProperty);
        set => SetValue(PaddingProperty, value);
    }

    internal void SwapChild(Element oldChild, Element newChild)
    {
        RemoveLogicalChild(oldChild);
        AddLogicalChild(newChild);
    }
}
