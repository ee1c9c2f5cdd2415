/*
 * Keeps an observable alert list in step with the alerts stored in the user database, and handles
 * alert selection. Refresh runs the load command, which reads the stored alerts and reconciles
 * Items on the main thread by removing, inserting and moving entries in place. Selecting an alert
 * presents it alone, marks it read in the database, updates the root unread count and starts a
 * read-confirmation sync.
 */
using MitaNex.Mobile.Mapping;
using MDatabase = MitaNex.Mobile.Models.Database;
using MDomain = MitaNex.Mobile.Models.Domain;

namespace MitaNex.Mobile.ViewModels;

public class AlertViewModel : BaseViewModel
{
    public ObservableCollection<MDomain.Alert> Items { get; set; }
    public Command LoadItemsCommand { get; set; }

    public AlertViewModel() : base()
    {
        Items = new();
        LoadItemsCommand = new (async () => await ExecuteGetAlertsCommand());
    }

    public async Task SelectAlert(MDomain.Alert selectedAlert)
    {
        // Only one alert is presented at a time, so the previously presented one is cleared unless
        // the same alert is selected again.
        var currentlyOpenAlert = Items.Where(a => a.IsBeingPresented).FirstOrDefault();

        if (currentlyOpenAlert != null && selectedAlert.ID != currentlyOpenAlert.ID)
            currentlyOpenAlert.IsBeingPresented = false;

        await ConfirmRead(selectedAlert);

        selectedAlert.IsBeingPresented = true;
        selectedAlert.HasBeenRead = true;
    }

    public override void Refresh()
    {
        base.Refresh();
        LoadItemsCommand.Execute(null);
    }

    private async Task ConfirmRead(MDomain.Alert alert)
    {
        // Alerts that are already read skip the database write, the unread-count refresh and the
        // sync.
        if (alert.HasBeenRead == false)
        {
            await UserDatabase.SetAlertReadAsync(alert.ID);

            if (RootViewModel != null)
                RootViewModel.NumberOfUnreadAlerts = await UserDatabase.GetAlertCountAsync();

            SyncService.SyncAlertReadConfirmationAsync();
        }
    }

    private async Task ExecuteGetAlertsCommand()
    {
        try
        {
            var alerts = (await UserDatabase.GetAlertsAsync()).ToList();

            // Items is changed only inside this main-thread callback, after the database read has
            // finished.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                foreach(var existingAlert in Items.ToList())
                {
                    if (alerts.Where(a => a.AlertID == existingAlert.ID).FirstOrDefault() == null)
                        Items.Remove(existingAlert);
                }
                
                // Database order [A, B, C] with Items [B, X]: X is removed first, then A is
                // inserted at 0, B already sits at 1, and C is inserted at 2, giving [A, B, C].
                for (int index = 0; index < alerts.Count(); index++)
                {
                    // If not found, insert new alert at correct index
                    var itemFound = Items.Where(a => a.ID == alerts[index].AlertID).FirstOrDefault();

                    if (itemFound == null)
                    {
                        Items.Insert(index, alerts[index].ToDomain());
                    }
                    else
                    {
                        // If index doesn't match, move existing item to that index
                        if (Items.IndexOf(itemFound) != index)
                            Items.Move(Items.IndexOf(itemFound), index);

                        // Update "HasBeenRead" status, in case it has changed
                        Items[index].HasBeenRead = alerts[index].ReadTimeStamp != null;
                    }
                }
            });
        }
        catch (Exception ex)
        {
            Mobile.Diagnostics.Logging.LogException(ex);
        }
    }
}
