// Stand-in for Syncfusion.Maui.Core: SfBadgeView, a view with a small text badge over its content.
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace Syncfusion.Maui.Core;

[ContentProperty(nameof(Content))]
public class SfBadgeView : View
{
    public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(SfBadgeView), null,
        propertyChanged: (b, o, n) => ((SfBadgeView)b).SwapChild((Element)o, (Element)n));

    public static readonly BindableProperty BadgeTextProperty = BindableProperty.Create(nameof(BadgeText), typeof(string), typeof(SfBadgeView), string.Empty);

    public static readonly BindableProperty BadgeSettingsProperty = BindableProperty.Create(nameof(BadgeSettings), typeof(BadgeSettings), typeof(SfBadgeView), null,
        propertyChanged: (b, o, n) => ((SfBadgeView)b).SwapChild((Element)o, (Element)n));

    public View Content
    {
        get => (View)GetValue(ContentProperty);
        set => SetValue(ContentProperty, value);
    }

    public string BadgeText
    {
        get => (string)GetValue(BadgeTextProperty);
        set => SetValue(BadgeTextProperty, value);
    }

    public BadgeSettings BadgeSettings
    {
        get => (BadgeSettings)GetValue(BadgeSettingsProperty);
        set => SetValue(BadgeSettingsProperty, value);
    }

    /// <summary>
    /// Only the content is a visual child; the badge and its settings are never drawn here, unlike
    /// Syncfusion's view.
    /// </summary>
    public override IReadOnlyList<IVisualTreeElement> GetVisualChildren()
    {
        return Content == null ? Array.Empty<IVisualTreeElement>() : new IVisualTreeElement[] { Content };
    }

    private void SwapChild(Element oldChild, Element newChild)
    {
        RemoveLogicalChild(oldChild);
        AddLogicalChild(newChild);
    }
}
