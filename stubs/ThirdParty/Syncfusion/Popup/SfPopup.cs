// Stand-in for Syncfusion.Maui.Popup: SfPopup, a view whose content (from ContentTemplate) is realized when it opens, as a
// child of the popup so it sees the popup's binding context. While open, that content is its one visual child.
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace Syncfusion.Maui.Popup;

public class SfPopup : View
{
    public static readonly BindableProperty IsOpenProperty = BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(SfPopup), false, BindingMode.TwoWay,
        propertyChanged: (b, o, n) => ((SfPopup)b).OnIsOpenChanged((bool)n));

    public static readonly BindableProperty ContentTemplateProperty = BindableProperty.Create(nameof(ContentTemplate), typeof(DataTemplate), typeof(SfPopup), null,
        propertyChanged: (b, o, n) => ((SfPopup)b).OnContentTemplateChanged());

    public static readonly BindableProperty PopupStyleProperty = BindableProperty.Create(nameof(PopupStyle), typeof(PopupStyle), typeof(SfPopup), null,
        propertyChanged: (b, o, n) => ((SfPopup)b).SwapChild((Element)o, (Element)n));

    /// <summary>
    /// ShowHeader, AutoSizeMode and AnimationMode are only stored in this stub. Nothing here draws
    /// a header, sizes the popup to its content or animates it, as the Syncfusion popup does.
    /// </summary>
    public static readonly BindableProperty ShowHeaderProperty = BindableProperty.Create(nameof(ShowHeader), typeof(bool), typeof(SfPopup), true);

    public static readonly BindableProperty AutoSizeModeProperty = BindableProperty.Create(nameof(AutoSizeMode), typeof(PopupAutoSizeMode), typeof(SfPopup), PopupAutoSizeMode.None);

    public static readonly BindableProperty AnimationModeProperty = BindableProperty.Create(nameof(AnimationMode), typeof(PopupAnimationMode), typeof(SfPopup), PopupAnimationMode.Zoom);

    private View _content;

    public bool IsOpen
    {
        get => (bool)GetValue(IsOpenProperty);
        set => SetValue(IsOpenProperty, value);
    }

    public DataTemplate ContentTemplate
    {
        get => (DataTemplate)GetValue(ContentTemplateProperty);
        set => SetValue(ContentTemplateProperty, value);
    }

    public PopupStyle PopupStyle
    {
        get => (PopupStyle)GetValue(PopupStyleProperty);
        set => SetValue(PopupStyleProperty, value);
    }

    public bool ShowHeader
    {
        get => (bool)GetValue(ShowHeaderProperty);
        set => SetValue(ShowHeaderProperty, value);
    }

    public PopupAutoSizeMode AutoSizeMode
    {
        get => (PopupAutoSizeMode)GetValue(AutoSizeModeProperty);
        set => SetValue(AutoSizeModeProperty, value);
    }

    public PopupAnimationMode AnimationMode
    {
        get => (PopupAnimationMode)GetValue(AnimationModeProperty);
        set => SetValue(AnimationModeProperty, value);
    }

    /// <summary>
    /// The position and the absolute offsets are ignored in this stub, which only sets IsOpen. The
    /// Syncfusion popup places itself relative to the given view.
    /// </summary>
    public void ShowRelativeToView(View relative, PopupRelativePosition position, double absoluteX = double.NaN, double absoluteY = double.NaN)
    {
        ArgumentNullException.ThrowIfNull(relative);
        IsOpen = true;
    }

    public override IReadOnlyList<IVisualTreeElement> GetVisualChildren()
    {
        return IsOpen && _content != null ? new IVisualTreeElement[] { _content } : Array.Empty<IVisualTreeElement>();
    }

    private void OnIsOpenChanged(bool isOpen)
    {
        if (isOpen)
        {
            Realize();
        }
    }

    private void OnContentTemplateChanged()
    {
        RemoveLogicalChild(_content);
        _content = null;
        if (IsOpen)
        {
            Realize();
        }
    }

    private void Realize()
    {
        if (_content != null || ContentTemplate == null)
        {
            return;
        }
        var template = ContentTemplate is DataTemplateSelector selector ? selector.SelectTemplate(BindingContext, this) : ContentTemplate;
        _content = template.CreateContent() as View ?? throw new InvalidOperationException("The ContentTemplate of an SfPopup must create a View.");
        AddLogicalChild(_content);
    }

    private void SwapChild(Element oldChild, Element newChild)
    {
        RemoveLogicalChild(oldChild);
        AddLogicalChild(newChild);
    }
}
