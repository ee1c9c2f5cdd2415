/*
 * Handles two swipe actions on app list rows: assigning an app to users picked on a modal
 * selection page, and removing a document-distributor app after a yes/no alert. Both handlers read
 * the row's AppListItem from the swipe item's CommandParameter and pass the actual work to
 * ViewModel.
 */
using MitaNex.Mobile.Enums;
using MitaNex.Mobile.Models.Domain;
using MitaNex.Mobile.Resources.Translations;
using MitaNex.Mobile.ViewModels;
using CommunityToolkit.Maui.Behaviors;
using Microsoft.Maui.Controls;
using Syncfusion.Maui.Popup;

namespace MitaNex.Mobile.Views;

public partial class AppListView : ContentView
{
    private async void SwipeItemView_Invoked(object sender, EventArgs e)
    {
        // CommandParameter carries the row's item, and anything that is not an AppListItem falls
        // through the type check below and does nothing.
        var tappedApp = ((SwipeItemView)sender)?.CommandParameter;

        if (tappedApp is AppListItem app)
        {
            var selectPage = SelectUserPage.CreatePage(AppResources.UserSearch, new SelectUserViewModel(app.AppName));

            await Navigation.PushModalAsync(selectPage);

            var selectedUsers = await selectPage.GetSelectedUsers();

            // A null result makes the comparison false, as does an empty list, so no assignment is
            // made in either case.
            if (selectedUsers?.Count > 0)
            {
                // Only these two app types are assigned, and any other type leaves the selection
                // unused.
                if (app.AppType == AppType.DocumentDistributor)
                {
                    await ViewModel.AssignDocumentDistributorApp(app.AppID, selectedUsers.Select(u => u.UserId).ToArray());
                }
                else if (app.AppType == AppType.DataCollector)
                {
                    await ViewModel.AssignDataCollectorApp(app.AppID, selectedUsers.Select(u => u.UserId).ToArray());
                }
            }
        }
    }

    private async void OnUnassignSwipeItem_Invoked(object sender, EventArgs e)
    {
        var tappedApp = ((SwipeItemView)sender)?.CommandParameter;

        if (tappedApp is AppListItem app)
        {
            // Only document distributors can be unassigned, so other types show no prompt.
            if (app.AppType == AppType.DocumentDistributor)
            {
                var result = await Application.Current.MainPage.DisplayAlert(
                    AppResources.Confirm,
                    string.Format(AppResources.AreYouSure_RemoveDocumentDistributor, app.AppName),
                    AppResources.Yes,
                    AppResources.No
                );

                // DisplayAlert returns true only for the Yes button.
                if (result)
                {
                    await ViewModel.RemoveDocumentDistributorApp(app.AppID);
                }
            }
        }
    }
}
