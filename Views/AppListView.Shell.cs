/*
 * Routes taps in the app list to shell navigation: selecting an item opens its details page, the
 * alerts button opens alerts, and a label tap opens either the syncing dialog or an action sheet.
 */
using MitaNex.Mobile.Controls;
using MitaNex.Mobile.Converters;
using MitaNex.Mobile.Models;
using MitaNex.Mobile.ViewModels;
using System.Diagnostics;

namespace MitaNex.Mobile.Views;

public partial class AppListView : ContentView
{
	public AppListView()
	{
		InitializeComponent();
	}

	public async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
	{
		if (appList.SelectedItem != null)
		{
			var app = (AppItem)appList.SelectedItem;
			await AppShell.Current.GoToAppDetailsPage(app.Id);

			// Clearing the selection lets the same item be picked again; the resulting null event
			// is ignored by the check above.
			appList.SelectedItem = null;
		}
	}

    private async void AlertsButton_Clicked(object sender, TappedEventArgs e)
    {
		await AppShell.Current.GoToAlertsPage();
    }

    private async void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        var applistViewModel = this.BindingContext as AppListViewModel;
        // Only a busy view model plus the sync-status label style opens the dialog.
        if (applistViewModel != null && applistViewModel.IsBusy && ((Label)sender).Style == SyncStatusMessageLabelStyle)
        {
            Debug.WriteLine($"#MODAL# CanAssignAppsConverter :: Convert :: OPENING SYNCING IN PROGRESS DIALOG");
            await AppShell.Current.ShowSyncingInProgressDialog();
        }
        else if (String.Compare(((Label)sender).Text, "Element Scripts Error") == 0)
        {
            await AppShell.Current.OpenOneIdPickerActionSheet();
        }
    }
}
