/*
 * Shows a searchable list of options, lets the user pick one or several, and returns the picked
 * options through a task. A caller gets that task from GetFieldValue, and it is completed when a
 * toolbar button is clicked, the back button is pressed, or an option is tapped in single-select
 * mode. The constructor records which options were selected at the start so that Back can return
 * them, and it sets up the toolbar according to AllowMultiSelect. The search bar handler is
 * attached while the page is visible.
 */
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Models.Domain.Forms;
using MitaNex.Mobile.Resources.Translations;
using MitaNex.Mobile.ViewModels;

namespace MitaNex.Mobile.Views;

public partial class SelectOptionPage
{
    /// <summary>
    /// Set to null after its result is set, so each task is completed at most once and later clicks
    /// are ignored.
    /// </summary>
    private TaskCompletionSource<List<SelectOption>>? _taskCompletionSource;

    /// <summary>
    /// Set by any list tap; once true, the hardware back button no longer completes the task.
    /// </summary>
    private bool HasChanges;
    private List<SelectOption>? _originalOptions;
    private SelectOptionViewModel? ViewModel => BindingContext as SelectOptionViewModel;

    public SelectOptionPage(SelectOptionViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
        // This is null if the view model or its list is null, and Back would then return null.
        _originalOptions = viewModel?.SelectOptions?.Where(o => o.IsSelected).Select(o => o.Data)?.ToList();
        BuildToolbarMenu();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        Diagnostics.LocalDiagnostics.LogEvent("Opening Select option page: " + ViewModel!.FieldName);

        chooseOptionLabel.Text = ViewModel!.AllowMultiSelect
            ? AppResources.Choose1orMoreOptions
            : AppResources.TapToSelect;

        // Removed again in OnDisappearing, so handlers do not stack up when the page appears
        // several times.
        mitaNexSearchBar.TextChanged += SearchBar_TextChanged;
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        mitaNexSearchBar.TextChanged -= SearchBar_TextChanged;
    }

    /// <summary>
    /// Call this before the user acts, because handlers that find no source do nothing.
    /// </summary>
    public Task<List<SelectOption>> GetFieldValue()
    {
        _taskCompletionSource = new TaskCompletionSource<List<SelectOption>>();

        return _taskCompletionSource.Task;
    }

    /// <summary>
    /// In multi-select mode the user confirms with Select. In single-select mode a tap completes
    /// the task, so the right button offers Clear.
    /// </summary>
    private void BuildToolbarMenu()
    {
        if (ViewModel!.AllowMultiSelect)
        {
            LeftSideButton.Text = AppResources.Clear;
            LeftSideButton.Clicked += ToolbarItem_ClearClicked;

            RightSideButton.Text = AppResources.Select;
            RightSideButton.Clicked += ToolbarItem_SelectClicked;
        }
        else
        {
            LeftSideButton.Text = AppResources.Back;
            LeftSideButton.Clicked += ToolbarItem_BackClicked;

            RightSideButton.Text = AppResources.Clear;
            RightSideButton.Clicked += ToolbarItem_ClearClicked;
        }
    }

    private void ToolbarItem_BackClicked(object? sender, EventArgs e)
    {
        // Return what was originally there
        if (_taskCompletionSource is not null)
        {
            _taskCompletionSource.SetResult(_originalOptions!);
            _taskCompletionSource = null;
        }
    }

    private void ToolbarItem_ClearClicked(object? sender, EventArgs e)
    {
        // Clear
        if (_taskCompletionSource is not null)
        {
            // This returns an empty list but leaves the IsSelected flags unchanged.
            _taskCompletionSource.SetResult(new List<SelectOption>());
            _taskCompletionSource = null;
        }
    }

    private void ToolbarItem_SelectClicked(object? sender, EventArgs e)
    {
        // Return List
        if (_taskCompletionSource is not null)
        {
            _taskCompletionSource.SetResult(ViewModel!.SelectOptions.Where(s => s.IsSelected).Select(s => s.Data).ToList());
            _taskCompletionSource = null;
        }
    }

    private void optionsList_ItemTapped(object? sender, ItemTappedEventArgs e)
    {
        if (e.Item is SelectableData<SelectOption> selectedItem)
        {
            if (ViewModel!.AllowMultiSelect)
            {
                selectedItem.IsSelected = !selectedItem.IsSelected;
            }
            else if (!selectedItem.IsSelected)
            {
                // Single select, but we tapped an unselected option
                ViewModel.SelectOptions.All(s =>
                {
                    s.IsSelected = false;
                    return true;
                });

                // Tapping an already selected option in single-select mode only deselects it, and
                // the task stays pending.
                selectedItem.IsSelected = true;

                // Return List
                if (_taskCompletionSource is not null)
                {
                    _taskCompletionSource.SetResult(ViewModel!.SelectOptions.Where(s => s.IsSelected).Select(s => s.Data).ToList());
                    _taskCompletionSource = null;
                }
            }
            else
            {
                // Single select, but we tapped an already selected option
                selectedItem.IsSelected = false;
            }
        }
        HasChanges = true;
    }

    private void SearchBar_TextChanged(object? sender, TextChangedEventArgs e)
    {
        optionsList.BeginRefresh();

        if (string.IsNullOrWhiteSpace(e.NewTextValue))
            optionsList.ItemsSource = ViewModel!.SelectOptions;
        else
            optionsList.ItemsSource = ViewModel!.SelectOptions.Where(o => o.Data.Title.ToLower().Contains(e.NewTextValue.ToLower()));

        optionsList.EndRefresh();
    }

    protected override bool OnBackButtonPressed()
    {
        // Returning true stops the platform's own back navigation in both branches.
        if (HasChanges)
        {
            return true;
        }

        ToolbarItem_BackClicked(this, EventArgs.Empty);
        return true;
    }

    public void Dispose()
    {
        _originalOptions = null;
        // Removing a handler that was never attached has no effect, so all four button handlers
        // can be detached whichever mode was used.
        optionsList.ItemTapped -= optionsList_ItemTapped;
        mitaNexSearchBar.TextChanged -= SearchBar_TextChanged;

        LeftSideButton.Clicked -= ToolbarItem_BackClicked;
        LeftSideButton.Clicked -= ToolbarItem_ClearClicked;
        RightSideButton.Clicked -= ToolbarItem_ClearClicked;
        RightSideButton.Clicked -= ToolbarItem_SelectClicked;
    }
}
