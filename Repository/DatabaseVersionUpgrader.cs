/*
 * Updates the schema once per app build. A stored AppVersion row for the current build string
 * skips the work; otherwise the tables are created or updated and the build is recorded.
 */
using MitaNex.Mobile.Models.Database;

namespace MitaNex.Mobile.Repository;

public class DatabaseVersionUpgrader : IDatabaseVersionUpgrader
{
    public async Task UpgradeToLatestAsync()
    {
        var database = DependencyService.Get<IDatabaseService>()?.Database;

        if (database is null)
        {
            return;
        }

        string build = AppInfo.BuildString;

        bool hasVersionTable = false;

        // Checked first so that a fresh database is not queried for a table it lacks.
        await database.ExecuteTransaction(tran => hasVersionTable = tran.GetTableInfo(nameof(AppVersion)).Count > 0);

        if (hasVersionTable && await database.ReadAppVersionByBuildAsync(build) is not null)
        {
            return;
        }

        await database.CreateOrUpdateAllTables();

        await database.InsertOrReplaceAsync(new AppVersion { Build = build });
    }
}
