// Stand-in for MAUI: INavigation, the page stacks a page can push onto and pop from.
namespace Microsoft.Maui.Controls;

public interface INavigation
{
    IReadOnlyList<Page> NavigationStack { get; }

    IReadOnlyList<Page> ModalStack { get; }

    void InsertPageBefore(Page page, Page before);

    Task<Page> PopAsync();

    Task<Page> PopAsync(bool animated);

    Task<Page> PopModalAsync();

    Task<Page> PopModalAsync(bool animated);

    Task PopToRootAsync();

    Task PopToRootAsync(bool animated);

    Task PushAsync(Page page);

    Task PushAsync(Page page, bool animated);

    Task PushModalAsync(Page page);

    Task PushModalAsync(Page page, bool animated);

    void RemovePage(Page page);
}
