using MitaNex.Mobile.ViewModels;
using CommunityToolkit.Mvvm.Messaging;
using Syncfusion.Maui.DataSource;
using Syncfusion.Maui.ListView;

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
}
