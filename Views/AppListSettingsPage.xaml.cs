/*
 * Lets the user reorder the app list by drag and drop and saves the new order when the page
 * disappears or Done is pressed. The drag handler only marks the view model's OrderHasChanged
 * flag, and the save paths read that flag.
 */
using System.Linq;
using MitaNex.Mobile.Models.Domain;
using MitaNex.Mobile.Resources.Translations;
using MitaNex.Mobile.ViewModels;
using Microsoft.Maui.Controls.Xaml;
using Syncfusion.Maui.ListView;

namespace MitaNex.Mobile.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class AppListSettingsPage : ContentPage
{
  /// <summary>
  /// Assigned in OnAppearing, so the drag handler and the save paths depend on OnAppearing having
  /// run first.
  /// </summary>
  private AppListViewModel viewModel;

  public AppListSettingsPage()
  {
    InitializeComponent();
  }

  public void ShowFlyoutControl()
  {
    flyoutControl.IsVisible = true;
  }

  protected override void OnAppearing()
  {
    base.OnAppearing();

    viewModel = (AppListViewModel)BindingContext;

    // Makes a drop reorder the bound collection itself, not only the displayed rows.
    appList.DragDropController.UpdateSource = true;
    appList.DataSource.Items.Select(x => (AppListItem)x).ToList();
  }

  protected override void OnDisappearing()
  {
    base.OnDisappearing();

    if (viewModel.OrderHasChanged)
    {
      viewModel.PersistSortOrderCommand.Execute(null);
    }
  }

  private void appList_ItemDragging(object sender, ItemDraggingEventArgs e)
  {
    // A drag that starts on an item with IsPositionFixed is cancelled at once.
    if (e.Action == DragAction.Start && ((AppListItem)appList.DataSource.Items[e.OldIndex]).IsPositionFixed)
    {
      e.Cancel = true;
    }

    if (e.Action == DragAction.Drop)
    {
      // Drops into the first FixedItemCount slots are refused; with 2, a drop at index 1 is
      // cancelled.
      if (e.NewIndex < viewModel.FixedItemCount)
      {
        e.Cancel = true;
      }
      else
      {
        // Dropping an item back on its own index does not count as a change.
        if (e.OldIndex != e.NewIndex)
        {
          viewModel.OrderHasChanged = true;
        }
      }
    }
  }

  private void DoneClicked(object sender, EventArgs e)
  {
    if (viewModel.OrderHasChanged)
    {
      viewModel.PersistSortOrderCommand.Execute(null);
    }

    (Application.Current.MainPage as FlyoutPage).Flyout = new AppListPage { Title = AppResources.Apps };
  }

}
