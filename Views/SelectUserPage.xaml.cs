/*
 * Shows a page where the user picks app users, and returns the picked users to the caller as an
 * awaitable task. CreatePage binds the view model and loads users only if it has none yet. The
 * caller then calls GetSelectedUsers to get a task. Confirming the assign action completes that
 * task with the selected users, and the back button completes it with null; either way the page
 * then closes itself if it is on the modal stack. While the page is visible, the search bar
 * filters the list by display name.
 */
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Models.Domain;
using MitaNex.Mobile.ViewModels;

using AppResources = MitaNex.Mobile.Resources.Translations.AppResources;

namespace MitaNex.Mobile.Views;

public partial class SelectUserPage : ContentPage
{
    /// <summary>
    /// Created by GetSelectedUsers and cleared once completed, so each task gets a single result;
    /// if GetSelectedUsers was never called, assign and back only close the page.
    /// </summary>
    private TaskCompletionSource<List<AppUserListItem>> _taskCompletionSource;

    private SelectUserViewModel ViewModel => BindingContext as SelectUserViewModel;

    public SelectUserPage()
    {
        InitializeComponent();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Attached on appearing and detached on disappearing, so showing the page again does not
        // add a duplicate handler.
        mitaNexSearchBar.TextChanged += SearchBar_TextChanged;
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        mitaNexSearchBar.TextChanged -= SearchBar_TextChanged;
    }

    public static SelectUserPage CreatePage(string title, SelectUserViewModel viewModel)
    {
        var page = new SelectUserPage
        {
            Title = title,
            BindingContext = viewModel
        };

        page.LoadUsers();

        return page;
    }

    public Task<List<AppUserListItem>> GetSelectedUsers()
    {
        _taskCompletionSource = new TaskCompletionSource<List<AppUserListItem>>();
        return _taskCompletionSource.Task;
    }

    public void LoadUsers()
    {
        // Loads only when the list is null or empty, so items already present are not reloaded.
        if ((ViewModel.AppUsersItems?.Count() ?? 0) == 0)
        {
            ViewModel.LoadItemsCommand.Execute(null);
        }
    }

    private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
    {
        appUserList.BeginRefresh();

        if (string.IsNullOrWhiteSpace(e.NewTextValue))
        {
            appUserList.ItemsSource = ViewModel.AppUsersItems;
        }
        else
        {
            // Case-insensitive substring match, e.g. "ann" matches "Joanna"; items with a null
            // display name are hidden while a filter is active.
            appUserList.ItemsSource = ViewModel.AppUsersItems.Where(i => i.Data.DisplayName != null && i.Data.DisplayName.ToLower().Contains(e.NewTextValue.ToLower()));
        }

        appUserList.EndRefresh();
    }

    private async void ToolbarItemAssign_Clicked(object sender, EventArgs e)
    {
        var confirm = await DisplayAlert(AppResources.AssignConfirmation, string.Format(AppResources.AssignConfirmationMessage, ViewModel.AppName), AppResources.Confirm, AppResources.Back);
        if (confirm)
        {
            if (_taskCompletionSource != null)
            {
                // Gives the underlying user data of every item marked IsSelected, which may be an
                // empty list.
                _taskCompletionSource.SetResult(ViewModel.AppUsersItems.Where(s => s.IsSelected).Select(s => s.Data).ToList());
                _taskCompletionSource = null;
            }

            if (Navigation.ModalStack.Count > 0)
            {
                await Navigation.PopModalAsync();
            }
        }
    }

    private async void BackButtonToolbar_Clicked(object sender, EventArgs e)
    {
        if (_taskCompletionSource != null)
        {
            // Null rather than an empty list tells the awaiting caller the selection was
            // cancelled.
            _taskCompletionSource.SetResult(null);
            _taskCompletionSource = null;
        }

        if (Navigation.ModalStack.Count > 0)
        {
            await Navigation.PopModalAsync();
        }
    }

    private void appUserList_ItemTapped(object sender, ItemTappedEventArgs e)
    {
        if (e.Item is SelectableData<AppUserListItem> item)
        {
            ViewModel.SelectItem(item);
        }
    }
}
