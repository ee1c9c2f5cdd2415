// Stand-in for Mopups: the popup stack. A pushed popup becomes a child of the application, as a modal page would (so it
// inherits the application's binding context and resources), is listed on top of PopupStack for the host to show and drive,
// and gets OnAppearing; a removed one gets OnDisappearing and leaves the application.
using Microsoft.Maui.Controls;
using Mopups.Pages;

namespace Mopups.Services;

internal sealed class PopupNavigation : IPopupNavigation
{
    private readonly List<PopupPage> _stack = new();

    public IReadOnlyList<PopupPage> PopupStack => _stack.ToArray();

    public Task PushAsync(PopupPage page, bool animate = true)
    {
        ArgumentNullException.ThrowIfNull(page);
        if (_stack.Contains(page))
        {
            throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");
        }
        _stack.Add(page);
        Application.Current?.AddLogicalChild(page);
        page.SendShown();
        return Task.CompletedTask;
    }

    public Task PopAsync(bool animate = true)
    {
        if (_stack.Count == 0)
        {
            throw new InvalidOperationException("No Page in PopupStack");
        }
        return RemovePageAsync(_stack[^1], animate);
    }

    public Task RemovePageAsync(PopupPage page, bool animate = true)
    {
        ArgumentNullException.ThrowIfNull(page);
        if (!_stack.Remove(page))
        {
            throw new InvalidOperationException("The page has not been pushed yet or has been removed already");
        }
        page.SendHidden();
        if (page.Parent is Application application)
        {
            application.RemoveLogicalChild(page);
        }
        return Task.CompletedTask;
    }
}
