// Stand-in for MAUI: the navigation an element reaches: pushes go to the nearest NavigationPage above it (or the detail
// NavigationPage of a FlyoutPage), modal pushes go to the application-wide modal stack.
namespace Microsoft.Maui.Controls;

internal sealed class PageNavigation : INavigation
{
    private readonly Element _owner;

    public PageNavigation(Element owner)
    {
        _owner = owner;
    }

    public IReadOnlyList<Page> NavigationStack => FindNavigationPage()?.Stack.ToList() ?? new List<Page>();

    public IReadOnlyList<Page> ModalStack => Application.Current?.ModalStack ?? Array.Empty<Page>();

    public void InsertPageBefore(Page page, Page before) => RequireNavigationPage().InsertPageBefore(page, before);

    public Task<Page> PopAsync() => PopAsync(true);

    public Task<Page> PopAsync(bool animated) => RequireNavigationPage().PopAsync(animated);

    public Task<Page> PopModalAsync() => PopModalAsync(true);

    /// <summary>
    /// The animated argument is ignored and the page leaves the modal stack at once, unlike MAUI,
    /// which animates the modal change when it is true.
    /// </summary>
    public Task<Page> PopModalAsync(bool animated) => Task.FromResult(RequireApplication().PopModal(null));

    public Task PopToRootAsync() => PopToRootAsync(true);

    public Task PopToRootAsync(bool animated) => RequireNavigationPage().PopToRootAsync(animated);

    public Task PushAsync(Page page) => PushAsync(page, true);

    public Task PushAsync(Page page, bool animated) => RequireNavigationPage().PushAsync(page, animated);

    public Task PushModalAsync(Page page) => PushModalAsync(page, true);

    /// <summary>
    /// The animated argument is ignored and the page joins the modal stack at once, unlike MAUI,
    /// which animates the modal push when it is true.
    /// </summary>
    public Task PushModalAsync(Page page, bool animated)
    {
        RequireApplication().PushModal(page);
        return Task.CompletedTask;
    }

    public void RemovePage(Page page) => RequireNavigationPage().RemovePage(page);

    private NavigationPage FindNavigationPage()
    {
        for (var current = _owner; current != null && current is not Application; current = current.Parent)
        {
            if (current is NavigationPage navigationPage)
            {
                return navigationPage;
            }
            if (current is FlyoutPage { Detail: NavigationPage detail })
            {
                return detail;
            }
        }
        return null;
    }

    private NavigationPage RequireNavigationPage([System.Runtime.CompilerServices.CallerMemberName] string operation = null)
    {
        return FindNavigationPage() ?? throw new InvalidOperationException($"{operation} is not supported globally on Android, please use a NavigationPage.");
    }

    private static Application RequireApplication()
    {
        return Application.Current ?? throw new InvalidOperationException("Modal navigation needs an Application.");
    }
}
