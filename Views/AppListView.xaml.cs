/*
 * Routes a tap in the app list to the page for the chosen app, or to the alerts page while any
 * alerts are unread. List selection events pass the chosen item to ItemSelected. It records the
 * item on the bound view model, clears the list selection, and builds a page whose binding context
 * depends on the item's app type. OpenPage then stores that page's view model on the list's view
 * model and shows the page. The alerts button and the sync log tap open their own pages.
 */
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
    /// <summary>
    /// Null when the binding context is not an AppListViewModel, and every handler below
    /// dereferences it.
    /// </summary>
    private AppListViewModel ViewModel => BindingContext as AppListViewModel;

    public AppListView()
    {
        InitializeComponent();
    }

    protected void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
        // The cast yields null when the selection is cleared, including by the reset in
        // ItemSelected, and ItemSelected ignores a null item.
        AppListItem item = e.SelectedItem as AppListItem;
        ItemSelected(item);
    }

    public void ItemSelected(AppListItem item)
    {
        if (item != null)
        {
            ViewModel.CurrentOpenApp = item;
            // Clearing the selection lets the same item be chosen again; it raises the selection
            // event again with a null item, which the null check drops.
            appList.SelectedItem = null;

            // if there are unread alerts, open alerts page
            if (ViewModel.NumberOfUnreadAlerts > 0)
            {
                // pop up an alert
                string unreadAlertMessage = String.Format(ViewModel.NumberOfUnreadAlerts == 1 ? AppResources.UnreadAlertMessage : AppResources.UnreadAlertMessages, ViewModel.NumberOfUnreadAlerts);

                // The message uses the singular resource for exactly one unread alert and the
                // plural for more, so three alerts format 3 into the plural text. The dialog is
                // queued and not awaited, so the alerts page opens without waiting for it to
                // close.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.Alerts, unreadAlertMessage, AppResources.OK);
                });

                // then open alerts page
                OpenAlertsPage();
            }
            else
            {
                // Reached only with no unread alerts, which take precedence over whichever app was
                // chosen.
                switch (item.AppType)
                {
                    case AppType.Inbox:
                        LocalDiagnostics.LogEvent($"Opening Data Collector Inbox {item.AppName}");

                        // The inbox list is built from the new-records title and a true flag
                        // rather than from an app ID.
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

                        // A distributor opens by its ID, while the unread and favourite entries
                        // pass their app type instead.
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
                    // Any other app type shows an empty detail page.
                    default:
                        var emptyPage = new EmptyDetailPage();
                        OpenPage(emptyPage);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// On a flyout layout the page becomes the detail inside a fresh navigation page. Otherwise
    /// pages are popped one at a time until the main phone page is on top, and the target is then
    /// pushed, so opening apps does not pile pages on the stack.
    /// </summary>
    private async void OpenPage(Page targetPage)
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
                await Application.Current.MainPage.Navigation.PopAsync();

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

        // Alerts are not a list item, so a stand-alone item carrying only the Alert type marks
        // them as the open app.
        ViewModel.CurrentOpenApp = new AppListItem() { AppType = AppType.Alert };
        OpenPage(new AlertsPage());
    }

    private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
    {
        // Opens the sync log modally, above the current navigation stack.
        Navigation.PushModalAsync(new SyncLogPage());
    }
}
