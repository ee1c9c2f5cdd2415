/*
 * Builds a tablet flyout layout whose side pane holds an app list page, wrapped in a navigation
 * page only on iOS, and opens that pane as soon as the page is created.
 */
using MitaNex.Mobile.Resources.Translations;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Handlers;

namespace MitaNex.Mobile.Views;

public partial class MainPageTablet : FlyoutPage
{
    /// <summary>
    /// Keeps the list page reachable directly, since on iOS Flyout holds the NavigationPage wrapper
    /// instead of the list itself.
    /// </summary>
    public AppListPage flyoutPage;

    public MainPageTablet()
    {
        InitializeComponent();

        flyoutPage = new AppListPage
        {
            Title = AppResources.Apps,
        };
        if (DeviceInfo.Current.Platform == DevicePlatform.iOS)
        {
            Flyout = new NavigationPage(flyoutPage) { Title = AppResources.Apps };
        }
        else
        {
            Flyout = flyoutPage;
        }
        IsPresented = true;
    }
}
