/*
 * Opens a per-user database and publishes it through the Database property, runs the version
 * upgrader, then removes duplicate and old records and clears stored files; CloseDatabase disposes
 * the instance and clears the property.
 */
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Interfaces;

namespace MitaNex.Mobile.Repository;

public class DatabaseService : IDatabaseService
{
    public IDatabase? Database { get; set; }

    public async Task InitDatabase(string username)
    {
        //First, close the database just in case
        Database?.Dispose();
        // The new instance is assigned first, so the cleanup calls below all run against it.
        Database = new MitaNexDatabase(username);

        await DependencyService.Get<IDatabaseVersionUpgrader>(DependencyFetchTarget.GlobalInstance).UpgradeToLatestAsync();

        // cleanup corrupted data
        await Database.DeleteDuplicateSubmissionRecordsAsync();

        // Remove old data
        await Database.DeleteOldSubmissionAsync();
        await Database.DeleteOldAlertsAsync();
        await Database.DeleteOldAppUserPermissionsAsync();

        await Task.Run(() =>
        {
            var _storageService = DependencyService.Get<IStorageService>();
            _storageService.ClearMyDocumentsFolder();
        });

        await Task.Run(() =>
        {
            var _storageService = DependencyService.Get<IStorageService>();
            _storageService.DeleteOldSyncLogs(username, 60);
        });
    }

    public void CloseDatabase()
    {
        Database?.Dispose();
        // Clearing the property leaves callers with null rather than a disposed instance, and
        // InitDatabase's null-conditional Dispose accepts that state.
        Database = null;
    }
}
