// Stand-in for MAUI: Page, a screen. Appearing/disappearing follow what is visible (see Application), alerts and action
// sheets go to the HeadlessScreen, and the back button goes to OnBackButtonPressed.
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls;

/// <summary>
/// Appearing and Disappearing fire only when IsVisibleOnScreen actually changes, so repeated sends
/// are ignored. Alert and action sheet tasks complete when the HeadlessScreen reports a pressed
/// button. DisplayAlert gives true only for the accept button, compared ignoring case.
/// </summary>
public class Page : VisualElement
{
    public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page), null);

    public static readonly BindableProperty IconImageSourceProperty = BindableProperty.Create(nameof(IconImageSource), typeof(ImageSource), typeof(Page), null);

    public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(Page), false);

    public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Page), default(Thickness));

    private readonly ObservableList<ToolbarItem> _toolbarItems = new();

    public Page()
    {
        _toolbarItems.Added += (item, _) => AddLogicalChild(item);
        _toolbarItems.Removed += (item, _) => RemoveLogicalChild(item);
    }

    public event EventHandler Appearing;

    public event EventHandler Disappearing;

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public ImageSource IconImageSource
    {
        get => (ImageSource)GetValue(IconImageSourceProperty);
        set => SetValue(IconImageSourceProperty, value);
    }

    public bool IsBusy
    {
        get => (bool)GetValue(IsBusyProperty);
        set => SetValue(IsBusyProperty, value);
    }

    public Thickness Padding
    {
        get => (Thickness)GetValue(PaddingProperty);
        set => SetValue(PaddingProperty, value);
    }

    public IList<ToolbarItem> ToolbarItems => _toolbarItems;

    public bool IsVisibleOnScreen { get; private set; }

    public Task DisplayAlert(string title, string message, string cancel)
    {
        return DisplayAlert(title, message, null, cancel);
    }

    public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
    {
        var completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        var buttons = new[] { accept, cancel }.Where(b => !string.IsNullOrEmpty(b)).ToArray();
        HeadlessScreen.Show(HeadlessDialog.Choice("Alert", title, message, buttons, cancel,
            pressed => completion.TrySetResult(accept != null && string.Equals(pressed, accept, StringComparison.OrdinalIgnoreCase))));
        return completion.Task;
    }

    public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
    {
        var completion = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        var all = new[] { cancel, destruction }.Concat(buttons ?? Array.Empty<string>()).Where(b => !string.IsNullOrEmpty(b)).ToArray();
        HeadlessScreen.Show(HeadlessDialog.Choice("ActionSheet", title, null, all, cancel, pressed => completion.TrySetResult(pressed)));
        return completion.Task;
    }

    public bool SendBackButtonPressed() => OnBackButtonPressed();

    public override IReadOnlyList<IVisualTreeElement> GetVisualChildren()
    {
        return LogicalChildren.OfType<VisualElement>().Cast<IVisualTreeElement>().ToList();
    }

    protected virtual void OnAppearing()
    {
    }

    protected virtual void OnDisappearing()
    {
    }

    protected virtual bool OnBackButtonPressed()
    {
        if (Parent is Application application && !ReferenceEquals(application.MainPage, this) && application.ModalStack.Contains(this))
        {
            application.PopModal(this);
            return true;
        }
        return false;
    }

    internal void SendAppearing()
    {
        if (IsVisibleOnScreen)
        {
            return;
        }
        IsVisibleOnScreen = true;
        OnAppearing();
        Appearing?.Invoke(this, EventArgs.Empty);
    }

    internal void SendDisappearing()
    {
        if (!IsVisibleOnScreen)
        {
            return;
        }
        IsVisibleOnScreen = false;
        OnDisappearing();
        Disappearing?.Invoke(this, EventArgs.Empty);
    }

    internal virtual IEnumerable<Page> VisibleChildPages => Array.Empty<Page>();
}
