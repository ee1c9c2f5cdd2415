// Stand-in for MAUI: FlyoutPage, a flyout (menu) page beside a detail page.
namespace Microsoft.Maui.Controls;

/// <summary>
/// Counts both flyout and detail as visible pages; the back button closes a presented flyout before
/// reaching the detail.
/// </summary>
public class FlyoutPage : Page
{
    public static readonly BindableProperty IsPresentedProperty = BindableProperty.Create(nameof(IsPresented), typeof(bool), typeof(FlyoutPage), false, BindingMode.TwoWay);

    public static readonly BindableProperty FlyoutLayoutBehaviorProperty = BindableProperty.Create(nameof(FlyoutLayoutBehavior), typeof(FlyoutLayoutBehavior), typeof(FlyoutPage), FlyoutLayoutBehavior.Default);
    private Page _flyout;
    private Page _detail;

    public Page Flyout
    {
        get => _flyout;
        // A flyout page without a Title is accepted here, unlike MAUI, which throws
        // InvalidOperationException.
        set => Swap(ref _flyout, value);
    }

    public Page Detail
    {
        get => _detail;
        set => Swap(ref _detail, value);
    }

    public bool IsPresented
    {
        get => (bool)GetValue(IsPresentedProperty);
        set => SetValue(IsPresentedProperty, value);
    }

    public FlyoutLayoutBehavior FlyoutLayoutBehavior
    {
        get => (FlyoutLayoutBehavior)GetValue(FlyoutLayoutBehaviorProperty);
        set => SetValue(FlyoutLayoutBehaviorProperty, value);
    }

    public override IReadOnlyList<IVisualTreeElement> GetVisualChildren() => VisibleChildPages.Cast<IVisualTreeElement>().ToList();

    internal override IEnumerable<Page> VisibleChildPages => new[] { _flyout, _detail }.Where(p => p != null);

    protected override bool OnBackButtonPressed()
    {
        if (IsPresented && FlyoutLayoutBehavior is FlyoutLayoutBehavior.Popover or FlyoutLayoutBehavior.Default)
        {
            IsPresented = false;
            return true;
        }
        if (_detail?.SendBackButtonPressed() == true)
        {
            return true;
        }
        return base.OnBackButtonPressed();
    }

    private void Swap(ref Page field, Page value, [System.Runtime.CompilerServices.CallerMemberName] string name = null)
    {
        if (ReferenceEquals(field, value))
        {
            return;
        }
        RemoveLogicalChild(field);
        field = value;
        AddLogicalChild(value);
        OnPropertyChanged(name);
        Application.Current?.UpdateVisiblePages();
    }
}
