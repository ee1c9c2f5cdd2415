/*
 * Lets the user pick an app user to forward a submission to, and hands the chosen user id back to
 * the caller as an awaitable result. The caller gets a task from GetForwardedToUserId. The page
 * then completes that task with the selected id after a Yes confirmation, or with null when the
 * user goes back. A search box narrows the list by display name.
 */
using MitaNex.Mobile.Controls;
using MitaNex.Mobile.Models.Domain;
using MitaNex.Mobile.ViewModels;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.ApplicationModel;

namespace MitaNex.Mobile.Views;
public partial class DataCollectorSubmissionForwardPage : ContentPage
{
    /// <summary>
    /// Pending result for the current caller; it is nulled once completed so a later back press
    /// does not call SetResult a second time, which throws on an already completed source.
    /// </summary>
    private TaskCompletionSource<int?> _taskCompletionSource;

    private DataCollectorSubmissionForwardViewModel ViewModel => BindingContext as DataCollectorSubmissionForwardViewModel;

    public DataCollectorSubmissionForwardPage()
    {
        InitializeComponent();
    }

    public static DataCollectorSubmissionForwardPage CreatePage(string title, DataCollectorSubmissionForwardViewModel viewModel)
    {
        var page = new DataCollectorSubmissionForwardPage
        {
            Title = title,
            BindingContext = viewModel,
        };
        
        return page;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        
        TitleLabel.Text = Title;
        
        // Attached on each appearance and detached in OnDisappearing, so the handler never runs
        // twice per keystroke.
        mitaNexSearchBar.TextChanged += SearchBar_TextChanged;
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        mitaNexSearchBar.TextChanged -= SearchBar_TextChanged;
    }
    
    /// <summary>
    /// Each call replaces the pending source, so only the task from the latest call receives a
    /// result.
    /// </summary>
    public Task<int?> GetForwardedToUserId()
    {
        _taskCompletionSource = new TaskCompletionSource<int?>();
        return _taskCompletionSource.Task;
    }

    private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
    {
        appUserList.BeginRefresh();
        // Empty or whitespace text restores the full, unfiltered list.
        if (string.IsNullOrWhiteSpace(e.NewTextValue))
        {
            appUserList.ItemsSource = ViewModel.AppUsersItems;
        }
        else
        {
            // Case-insensitive substring match, so "an" keeps "Jan Smith"; items with a null
            // DisplayName never match.
            appUserList.ItemsSource = ViewModel.AppUsersItems.Where(i => i.DisplayName?.ToLower().Contains(e.NewTextValue.ToLower()) == true);
        }

        appUserList.EndRefresh();
    }
    
    private async Task DoForward(AppUserListItem item)
    {
        var assignedToUserName = item.DisplayName ?? "Unknown";
        var assignedToUserId = item.UserId;
        
        var selection = await DisplayAlert("Forwarding", $"Forward to {assignedToUserName}?", "Yes", "No");

        // Answering No leaves the task pending and the page open for another choice.
        if (selection)
        {
            _taskCompletionSource.SetResult(assignedToUserId);
            _taskCompletionSource = null;
            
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
            _taskCompletionSource.SetResult(null);
            _taskCompletionSource = null;
        }
        
        if (Navigation.ModalStack.Count > 0)
        {
            await Navigation.PopModalAsync();
        }
    }

    protected override bool OnBackButtonPressed()
    {
        if (_taskCompletionSource != null)
        {
            // A null result tells the caller that no user was chosen.
            _taskCompletionSource.SetResult(null);
            _taskCompletionSource = null;
        }
        
        return base.OnBackButtonPressed();
    }

    private void FormSubmissionForward_ItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
        if (e.SelectedItem != null)
        {
            var selectedItem = e.SelectedItem as AppUserListItem;
            // Queued on the main thread because DoForward shows an alert; the handler returns
            // without waiting for it.
            MainThread.BeginInvokeOnMainThread(async () => await DoForward(selectedItem));
        }
    }
}
