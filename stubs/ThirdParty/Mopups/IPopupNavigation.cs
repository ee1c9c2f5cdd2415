// Stand-in for Mopups: IPopupNavigation, the stack of popup pages shown over the app's pages.
using Mopups.Pages;

namespace Mopups.Services;

public interface IPopupNavigation
{
    IReadOnlyList<PopupPage> PopupStack { get; }

    Task PushAsync(PopupPage page, bool animate = true);

    Task PopAsync(bool animate = true);

    Task RemovePageAsync(PopupPage page, bool animate = true);
}
