// Stand-in for MAUI: ContentPage, a page showing one content view.
namespace Microsoft.Maui.Controls;

/// <summary>
/// Keeps the content view as the page's single logical child and swaps it on each change.
/// </summary>
[ContentProperty(nameof(Content))]
public class ContentPage : Page
{
    public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage), null,
        propertyChanged: (b, o, n) => ((ContentPage)b).SwapContent((View)o, (View)n));

    public static readonly BindableProperty HideSoftInputOnTappedProperty = BindableProperty.Create(nameof(HideSoftInputOnTapped), typeof(bool), typeof(ContentPage), false);

    public View Content
    {
        get => (View)GetValue(ContentProperty);
        set => SetValue(ContentProperty, value);
    }

    public bool HideSoftInputOnTapped
    {
        get => (bool)GetValue(HideSoftInputOnTappedProperty);
        set => SetValue(HideSoftInputOnTappedProperty, value);
    }

    private void SwapContent(View oldContent, View newContent)
    {
        RemoveLogicalChild(oldContent);
        AddLogicalChild(newContent);
    }
}
