using MitaNex.Mobile.ViewModels;
using CommunityToolkit.Mvvm.Messaging;
using Syncfusion.Maui.DataSource;
using Syncfusion.Maui.ListView;
using Syncfusion.Maui.Popup;

namespace MitaNex.Mobile.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class DataCollectorSubmissionListPage : ContentPage
{
	private bool _shouldRefreshListOnAppear = false;
	private bool _initialisedDataGrid;
	private bool _filterDataGridSubscribed;

	public DataCollectorSubmissionListPage()
	{
		InitializeComponent();
	}

	private DataCollectorSubmissionListViewModel ViewModel => BindingContext as DataCollectorSubmissionListViewModel;

	private async void New_Clicked(object sender, EventArgs e)
	{
		var page = DataCollectorSubmissionDetailPage.CreatePage(ViewModel.Title, new DataCollectorSubmissionViewModel(ViewModel.AppId));
		await Navigation.PushModalAsync(page);
	}

	private void OnSortTapped(object sender, TappedEventArgs e)
	{
		sortPopUp.ShowRelativeToView(sender as View, PopupRelativePosition.AlignRight, 0, 0);
	}

	private void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
	{
		Navigation.PushModalAsync(new SyncLogPage());
	}
}
