/*
 * Sends data collector submission media to the cloud, given whether a connection can be made, and
 * reports a sync status.
 */
using MitaNex.Mobile.Models.Database.Extensions;
using MitaNex.Mobile.Sync;

namespace MitaNex.Mobile.Interfaces;

public interface IBackgroundSyncService
{
    SyncStatus SyncDataCollectorSubmissionMediaToCloud(IEnumerable<DataCollectorSubmissionMedia> toSubmit, bool canConnect);
}
