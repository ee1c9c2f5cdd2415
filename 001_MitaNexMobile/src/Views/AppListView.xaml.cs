using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Enums;
using MitaNex.Mobile.Interfaces;
using MitaNex.Mobile.Models.Domain;
using MitaNex.Mobile.Resources.Translations;
using MitaNex.Mobile.ViewModels;
using Microsoft.AppCenter.Crashes;

namespace MitaNex.Mobile.Views;

public partial class AppListView : ContentView
{
    private AppListViewModel ViewModel => BindingContext as AppListViewModel;

    public AppListView()
    {
        InitializeComponent();
    }

    protected void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
        AppListItem item = e.SelectedItem as AppListItem;
        ItemSelected(item);
    }

    public void ItemSelected(AppListItem item)
    {
        if (item != null)
        {
            ViewModel.CurrentOpenApp = item;
            appList.SelectedItem = null;

            // if there are unread alerts, open alerts page
            if (ViewModel.NumberOfUnreadAlerts > 0)
            {
                // pop up an alert
                string unreadAlertMessage = ViewModel.NumberOfUnreadAlerts == 1 ? AppResources.UnreadAlertMessage : String.Format(AppResources.UnreadAlertMessages, ViewModel.NumberOfUnreadAlerts);

                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Alerts, unreadAlertMessage, AppResources.OK);
                });

                // then open alerts page
                OpenAlertsPage();
            }
            else
            {
                switch (item.AppType)
                {
                    case AppType.Inbox:
                        LocalDiagnostics.LogEvent($"Opening Data Collector Inbox {item.AppName}");

                        var dataCollectorInboxPage = new DataCollectorSubmissionListPage()
                        {
                            BindingContext = new DataCollectorSubmissionListViewModel(AppResources.NewRecords, true)
                        };

                        // Open dataCollector page
                        OpenPage(dataCollectorInboxPage);
                        break;
                    case AppType.DataCollector:
                        LocalDiagnostics.LogEvent($"Opening Data Collector {item.AppName}");

                        var dataCollectorPage = new DataCollectorSubmissionListPage
                        {
                            BindingContext = new DataCollectorSubmissionListViewModel(item.AppID, item.AppName)
                        };

                        // Open dataCollector page
                        OpenPage(dataCollectorPage);
                        break;
                    case AppType.DocumentDistributor:
                    case AppType.UnreadDocument:
                    case AppType.FavouriteDocument:
                        LocalDiagnostics.LogEvent($"Opening Document Distributor {item.AppName}");

                        var ddPage = new DocumentDistributorItemDetailPage();

                        if (item.AppType == AppType.DocumentDistributor)
                        {
                            ddPage.BindingContext = new DocumentDistributorItemViewModel(item.AppID);
                        }
                        else
                        {
                            ddPage.BindingContext = new DocumentDistributorItemViewModel(item.AppType);
                        }
                        OpenPage(ddPage);
                        break;
                    default:
                        var emptyPage = new EmptyDetailPage();
                        OpenPage(emptyPage);
                        break;
                }
            }
        }
    }

    private void OpenPage(Page targetPage)
    {
        ViewModel.CurrentOpenAppViewModel = targetPage.BindingContext as BaseViewModel;

        // if we're on a tablet, just set the Detail to the selected item
        if (Application.Current.MainPage is FlyoutPage)
        {
            (Application.Current.MainPage as FlyoutPage).Detail = new NavigationPage(targetPage);
        }
        else
        {
            // pop to root
            while (!(Application.Current.MainPage.Navigation.NavigationStack.Last() is MainPagePhone))
                Application.Current.MainPage.Navigation.PopAsync();

            // open the selected app
            Application.Current.MainPage.Navigation.PushAsync(targetPage);
        }
    }

    void AlertsButton_Clicked(object sender, EventArgs e)
    {
        OpenAlertsPage();
    }

    private void OpenAlertsPage()
    {
        LocalDiagnostics.LogEvent("Opening Alerts");

        ViewModel.CurrentOpenApp = new AppListItem() { AppType = AppType.Alert };
        OpenPage(new AlertsPage());
    }

    private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
    {
        Navigation.PushModalAsync(new SyncLogPage());
    }

    public async void OnRemoveApp(object sender, EventArgs e)
    {
        var menuItem = (MenuFlyoutItem)sender;
        var selectedApp = (AppListItem)menuItem.BindingContext;

        if (ViewModel.DataExplorerApp != null && ConnectivityHelper.ConnectivitySwitch())
        {
            string questionText;

            // is the data collector form frequently updated?
            if (selectedApp.LastSubmissionId != null)
            {
                LocalDiagnostics.LogEvent($"Data Collector dismissed from home screen {selectedApp.AppName} by user with username {UserInfo.User.Username} on device name {UserInfo.DeviceToRegister.FriendlyName}");

                questionText = String.Format(AppResources.UnassignAppWarningDataCollector, selectedApp.AppName);
            }
            else
            {
                questionText = String.Format(AppResources.UnassignAppWarning, selectedApp.AppName);
            }

            bool answer = await Application.Current.MainPage.DisplayAlert(AppResources.RemoveApp, questionText, AppResources.Yes, AppResources.No);

            if (answer)
            {
                LocalDiagnostics.LogEvent($"{selectedApp.AppType.ToString()}... dismissed from home screen {selectedApp.AppName} by user with username {UserInfo.User.Username} on device name {UserInfo.DeviceToRegister.FriendlyName}");
                // mark app as unassigned
                var resultURI = await ViewModel.DataExplorerApp.UnassignApp(selectedApp.AppType.ToString(), selectedApp.AppID);

                if (resultURI.IsValidResult)
                {
                    // make sure the app knows about unassigning it
                    ViewModel.RecentlyUnassignedApps.Add(selectedApp.AppType + " " + selectedApp.AppID);
                    LocalDiagnostics.LogEvent($"{selectedApp.AppType.ToString()}... dismissed from home screen {selectedApp.AppName} syncing with server is completed, user with username {UserInfo.User.Username} on device name {UserInfo.DeviceToRegister.FriendlyName}");
                    // remove the app from list
                    ViewModel.AppItems.Remove(selectedApp);
                }
                else
                {
                    LocalDiagnostics.LogEvent($"{selectedApp.AppType.ToString()}... dismissed from home screen {selectedApp.App.Name} syncing with server is failed, user with username {UserInfo.User.Username} on device name {UserInfo.DeviceToRegister.FriendlyName}");                
                    await Application.Current.MainPage.DisplayAlert("Warning", AppResources.NetworkIsBusy, AppResources.OK);
                }

            } else
            {
                LocalDiagnostics.LogEvent($"{selectedApp.AppType.ToString()}... dismissing from home screen {selectedApp.AppName} cancelled by user user with username {UserInfo.User.Username} on device name {UserInfo.DeviceToRegister.FriendlyName}");
            }
        }
    }

    public async void OnAssignApp(object sender, EventArgs e)
    {
        // on android, this will actually be getting the BindingContext of the MenuItem (the toolbarItem).
        // on iOS and Windows, it will get the BindingContext of the selected Collection object
        var selectedApp = (AppListItem)(sender as BindableObject).BindingContext;
        if (selectedApp != null && ViewModel.DataExplorerApp != null && ConnectivityHelper.ConnectivitySwitch())
        {
            LocalDiagnostics.LogEvent($"{selectedApp.AppType.ToString()}... added to home screen {selectedApp.AppName} by user with username {UserInfo.User.Username} on device name {UserInfo.DeviceToRegister.FriendlyName}");

            // mark app as assigned
            var resultURI = await ViewModel.DataExplorerApp.AssignApp(selectedApp.AppType.ToString(), selectedApp.AppID);

            // make sure app isn't automatically unassigned again
            ViewModel.RecentlyUnassignedApps.Remove(selectedApp.AppType + " " + selectedApp.AppID);

            if (resultURI.IsValidResult)
            {
                LocalDiagnostics.LogEvent($"{selectedApp.AppType.ToString()}... added to home screen {selectedApp.AppName} syncing with server is completed, user with username {UserInfo.User.Username} on device name {UserInfo.DeviceToRegister.FriendlyName}");
               
                await Application.Current.MainPage.DisplayAlert("Assigned", string.Format(AppResources.AppSuccessfullyAssigned, selectedApp.AppName), AppResources.OK);

            }
            else
            {
                LocalDiagnostics.LogEvent($"{selectedApp.AppType.ToString()}... added to home screen {selectedApp.AppName} syncing with server is failed, user with username {UserInfo.User.Username} on device name {UserInfo.DeviceToRegister.FriendlyName}");
                await Application.Current.MainPage.DisplayAlert("Warning", AppResources.NetworkIsBusy, AppResources.OK);
            }
        }
    }
}
