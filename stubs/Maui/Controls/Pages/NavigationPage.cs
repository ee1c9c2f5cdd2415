// Stand-in for MAUI: NavigationPage, a stack of pages of which the top one is shown.
namespace Microsoft.Maui.Controls;

/// <summary>
/// The last page in the list is CurrentPage and the only visible child page. Push, pop and
/// RemovePage ask Application.Current to recompute the visible pages.
/// </summary>
public class NavigationPage : Page
{
    public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(NavigationPage), true);

    private readonly List<Page> _stack = new();

    public NavigationPage()
    {
    }

    public NavigationPage(Page root)
    {
        Push(root);
    }

    public Page RootPage => _stack.FirstOrDefault();

    public Page CurrentPage => _stack.LastOrDefault();

    internal IReadOnlyList<Page> Stack => _stack;

    public static bool GetHasNavigationBar(BindableObject page) => (bool)page.GetValue(HasNavigationBarProperty);

    public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);

    public Task PushAsync(Page page) => PushAsync(page, true);

    /// <summary>
    /// The animated argument is ignored, and the returned task has already completed, whereas
    /// MAUI's navigation tasks finish after the platform transition.
    /// </summary>
    public Task PushAsync(Page page, bool animated)
    {
        Push(page);
        Application.Current?.UpdateVisiblePages();
        return Task.CompletedTask;
    }

    public Task<Page> PopAsync() => PopAsync(true);

    public Task<Page> PopAsync(bool animated)
    {
        if (_stack.Count <= 1)
        {
            return Task.FromResult<Page>(null);
        }
        var page = _stack[^1];
        Remove(page);
        Application.Current?.UpdateVisiblePages();
        return Task.FromResult(page);
    }

    public Task PopToRootAsync() => PopToRootAsync(true);

    public Task PopToRootAsync(bool animated)
    {
        if (_stack.Count <= 1)
        {
            return Task.CompletedTask;
        }
        while (_stack.Count > 1)
        {
            Remove(_stack[^1]);
        }
        Application.Current?.UpdateVisiblePages();
        return Task.CompletedTask;
    }

    internal void InsertPageBefore(Page page, Page before)
    {
        var index = _stack.IndexOf(before);
        if (index < 0)
        {
            throw new ArgumentException("The page to insert before is not in the navigation stack.", nameof(before));
        }
        if (_stack.Contains(page))
        {
            throw new ArgumentException("The page is already in the navigation stack.", nameof(page));
        }
        _stack.Insert(index, page);
        AddLogicalChild(page);
    }

    internal void RemovePage(Page page)
    {
        if (!_stack.Contains(page))
        {
            throw new ArgumentException("The page is not in the navigation stack.", nameof(page));
        }
        if (_stack.Count == 1)
        {
            throw new InvalidOperationException("The root page cannot be removed.");
        }
        Remove(page);
        Application.Current?.UpdateVisiblePages();
    }

    public override IReadOnlyList<IVisualTreeElement> GetVisualChildren()
    {
        return CurrentPage == null ? Array.Empty<IVisualTreeElement>() : new IVisualTreeElement[] { CurrentPage };
    }

    internal override IEnumerable<Page> VisibleChildPages => CurrentPage == null ? Array.Empty<Page>() : new[] { CurrentPage };

    protected override bool OnBackButtonPressed()
    {
        if (CurrentPage?.SendBackButtonPressed() == true)
        {
            return true;
        }
        if (_stack.Count > 1)
        {
            _ = PopAsync();
            return true;
        }
        return base.OnBackButtonPressed();
    }

    private void Push(Page page)
    {
        if (page == null)
        {
            throw new ArgumentNullException(nameof(page));
        }
        if (_stack.Contains(page))
        {
            throw new InvalidOperationException("The page is already in the navigation stack.");
        }
        _stack.Add(page);
        AddLogicalChild(page);
        OnPropertyChanged(nameof(CurrentPage));
    }

    private void Remove(Page page)
    {
        _stack.Remove(page);
        RemoveLogicalChild(page);
        OnPropertyChanged(nameof(CurrentPage));
    }
}
