/*
 * Code-behind for a page listing data collector submission records. It builds the row commands,
 * filters the shown rows by search text, and sends sort taps, swipe actions and row taps to the
 * view model or to modal pages. The view model is read from BindingContext, and most handlers use
 * it without a null check. A search survives reloads because ShowItems runs again whenever Items
 * changes. After an inbox record is opened, the list refreshes when the page reappears.
 */
using MitaNex.Mobile.Models.Domain;
using MitaNex.Mobile.Resources.Translations;
using MitaNex.Mobile.ViewModels;
using CommunityToolkit.Mvvm.Messaging;
using Syncfusion.Maui.DataSource;
using Syncfusion.Maui.ListView;
using Syncfusion.Maui.Popup;

namespace MitaNex.Mobile.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class DataCollectorSubmissionListPage : ContentPage
{
	/// <summary>
	/// Set only when opening an inbox record reports true. OnAppearing uses it once and then clears
	/// it.
	/// </summary>
	private bool _shouldRefreshListOnAppear = false;
	private bool _initialisedDataGrid;
	/// <summary>
	/// Ensures the CollectionChanged handler is attached only once, even if the binding context
	/// changes several times.
	/// </summary>
	private bool _filterDataGridSubscribed;
	/// <summary>
	/// Limits PlaySwipeHintAsync to at most one run per page instance.
	/// </summary>
	private bool _swipeHintPlayed;

	public DataCollectorSubmissionListPage()
	{
		// The commands are get-only properties with no change notification, so they are assigned
		// before InitializeComponent. Bindings made while the XAML loads then see them.
		ItemSelectedCommand = new Command<DataCollectorSubmissionItem>(async item => await OpenSubmissionAsync(item));
		DeleteCommand = SwipeCommand(DeleteSubmissionAsync);
		RemoveCommand = SwipeCommand(RemoveSubmissionAsync);
		ForwardCommand = SwipeCommand(ForwardSubmissionAsync);
		EmailCommand = SwipeCommand(item => ViewModel.CreateEmail(item));
		CopyCommand = SwipeCommand(item => ViewModel.CopySubmission(item.Reference));

		InitializeComponent();

		// The collection view field exists only after InitializeComponent, so the item template is
		// set here.
		formSubmissionListCollectionView.ItemTemplate = CreateSubmissionItemTemplate();
		mitaNexSearchBar.TextChanged += SearchBar_TextChanged;
	}

	public Command ItemSelectedCommand { get; }

	public Command DeleteCommand { get; }

	public Command RemoveCommand { get; }

	public Command ForwardCommand { get; }

	public Command EmailCommand { get; }

	public Command CopyCommand { get; }

	private DataCollectorSubmissionListViewModel ViewModel => BindingContext as DataCollectorSubmissionListViewModel;

	/// <summary>
	/// A row's swipe action: its parameter is the row's swipe view, whose binding context is the record.
	/// </summary>
	private static Command SwipeCommand(Func<DataCollectorSubmissionItem, Task> action) =>
		new Command<SwipeView>(async swipeView => await action((DataCollectorSubmissionItem)swipeView.BindingContext));

	protected override void OnBindingContextChanged()
	{
		base.OnBindingContextChanged();

		// a phone shows the page's navigation bar, not its header row: New goes there
		if (ViewModel is { IsAndroidFlyout: false, IsInbox: false } && ToolbarItems.Count == 0)
		{
			// The Count check stops a repeated binding-context change from adding a second New
			// item.
			ToolbarItems.Add(new ToolbarItem { Text = AppResources.New, Command = new Command(() => New_Clicked(this, EventArgs.Empty)) });
		}

		// a reload or a new order of the records keeps the search
		if (ViewModel != null && !_filterDataGridSubscribed)
		{
			_filterDataGridSubscribed = true;
			ViewModel.Items.CollectionChanged += (s, e) =>
			{
				// With no search, ItemsSource is Items itself and updates on its own. A filtered
				// source is a separate list and must be rebuilt.
				if (!string.IsNullOrWhiteSpace(ViewModel.SearchText))
				{
					ShowItems();
				}
			};
		}
	}

	protected override void OnAppearing()
	{
		base.OnAppearing();

		if (_shouldRefreshListOnAppear)
		{
			_shouldRefreshListOnAppear = false;
			ViewModel.Refresh();
		}
	}

	private async Task OpenSubmissionAsync(DataCollectorSubmissionItem item)
	{
		// a record opened from the inbox is no longer new: the inbox reloads (and closes when none remain) once it shows again
		if (ViewModel.IsInbox)
		{
			// The returned flag decides whether the list reloads when this page shows again.
			_shouldRefreshListOnAppear = await ViewModel.UserDatabase.CloseAssignedSubmissionAlertWithResult(item.AppId, item.ID);
		}

		var page = DataCollectorSubmissionDetailPage.CreatePage(item.AppTitle, new DataCollectorSubmissionViewModel(item.AppId, item.Reference));
		await Navigation.PushModalAsync(page);
	}

	private async Task DeleteSubmissionAsync(DataCollectorSubmissionItem item)
	{
		if (await DisplayAlert(AppResources.Delete, AppResources.ConfirmDelete, AppResources.Yes, AppResources.No))
		{
			await ViewModel.DeleteSubmission(item.ID);
		}
	}

	private async Task RemoveSubmissionAsync(DataCollectorSubmissionItem item)
	{
		if (await DisplayAlert(AppResources.Remove, AppResources.ConfirmRemove, AppResources.Yes, AppResources.No))
		{
			await ViewModel.RemoveSubmission(item.ID, item.AppId);
		}
	}

	private async Task ForwardSubmissionAsync(DataCollectorSubmissionItem item)
	{
		// A record that still has a running timer cannot be forwarded.
		if (await ViewModel.HasIncompleteTimerInSubmission(item.Reference))
		{
			await DisplayAlert(AppResources.Forward, AppResources.CannotForwardWithRunningTimer, AppResources.OK);
			return;
		}

		var page = DataCollectorSubmissionForwardPage.CreatePage(item.AppTitle, new DataCollectorSubmissionForwardViewModel(await ViewModel.DataCollectorReferenceId(item.AppId)));
		await Navigation.PushModalAsync(page);

		// Waits for the forward page's result. A null result means no user was picked, and nothing
		// is forwarded.
		var forwardToUserId = await page.GetForwardedToUserId();
		if (forwardToUserId != null)
		{
			await ViewModel.ForwardSubmission(item.Reference, forwardToUserId.Value);
		}
	}

	/// <summary>
	/// Briefly opens the first row's swipe actions, once, so the user learns that rows can be swiped.
	/// </summary>
	private async Task<bool> PlaySwipeHintAsync(SwipeView swipeView, int indexPath)
	{
		// Only the row at index 0 plays the hint.
		if (indexPath != 0 || _swipeHintPlayed)
		{
			return false;
		}

		_swipeHintPlayed = true;
		// Opens the right-hand items, waits 500 ms, then closes them. Returns true only when the
		// hint played.
		swipeView.Open(OpenSwipeItem.RightItems);
		await Task.Delay(500);
		await swipeView.CloseAsync();
		return true;
	}

	private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
	{
		ViewModel.SearchText = e.NewTextValue;
		ShowItems();
	}

	private void ShowItems()
	{
		// Matching ignores case and skips null headers. For example, the search "abc" keeps a
		// record whose level-2 header is "xABCy". The filtered rows are copied into a new list.
		formSubmissionListCollectionView.ItemsSource = string.IsNullOrWhiteSpace(ViewModel.SearchText)
			? ViewModel.Items
			: ViewModel.Items.Where(i => new[] { i.HeaderLevel1Contents, i.HeaderLevel2Contents, i.HeaderLevel3Contents }
				.Any(text => text?.Contains(ViewModel.SearchText, StringComparison.OrdinalIgnoreCase) == true)).ToList();
	}

	private void SortOn1stTapped(object sender, TappedEventArgs e) => SortOn(1);

	private void SortOn2ndTapped(object sender, TappedEventArgs e) => SortOn(2);

	private void SortOn3rdTapped(object sender, TappedEventArgs e) => SortOn(3);

	private void SortOn(int headerLevel)
	{
		// The header level picks the option by property name, so level 2 looks up
		// "HeaderLevel2Contents". If no option matches, the flags stay unchanged, but the popup
		// still closes.
		var sortOption = ViewModel.SortOptions.FirstOrDefault(o => o.PropertyName == $"HeaderLevel{headerLevel}Contents");
		if (sortOption != null)
		{
			ViewModel.SortOn1st = headerLevel == 1;
			ViewModel.SortOn2nd = headerLevel == 2;
			ViewModel.SortOn3rd = headerLevel == 3;
			ViewModel.ReOrder(sortOption);
		}
		sortPopUp.IsOpen = false;
	}

	private async void New_Clicked(object sender, EventArgs e)
	{
		var page = DataCollectorSubmissionDetailPage.CreatePage(ViewModel.Title, new DataCollectorSubmissionViewModel(ViewModel.AppId));
		await Navigation.PushModalAsync(page);
	}

	private void OnSortTapped(object sender, TappedEventArgs e)
	{
		// Anchors the sort popup to the tapped view, right-aligned, with no offset.
		sortPopUp.ShowRelativeToView(sender as View, PopupRelativePosition.AlignRight, 0, 0);
	}

	private void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
	{
		// The modal push is not awaited.
		Navigation.PushModalAsync(new SyncLogPage());
	}
}
