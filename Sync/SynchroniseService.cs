/*
 * Moves data both ways between the local database and the cloud API. DoSync picks one of three
 * ordered task lists (first-time, submissions-only or full), queues them as delegates and runs
 * them one at a time. It folds each returned SyncStatus into a running total and stops when the
 * queue empties, the shared cancellation token fires or the status turns fatal. The upload loops
 * here wait while the IsPaused flag set by Pause is on, and each operation ends with CompleteSync
 * using the connectivity at that moment. Public single-purpose methods wrap one operation and skip
 * it when offline; deferred work goes into FurtherSyncQueue, which CompleteSyncQueueAsync drains
 * after a document fetch.
 */
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Enums;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Interfaces;
using MitaNex.Mobile.Mapping;
using MitaNex.Mobile.Models.API;
using MitaNex.Mobile.Models.API.RequestModel;
using MitaNex.Mobile.Models.API.ResponseModel;
using MitaNex.Mobile.Models.Database;
using MitaNex.Mobile.Repository;
using Mopups.Services;
using System.Collections.Concurrent;
using System.Net.Http;
using static SQLite.SQLite3;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Devices.Sensors;
using Org.Json;
using System.Net.Http.Json;
using Telerik.Maui.Controls.Compatibility;
using MitaNex.Mobile.Models;
using MitaNex.Mobile.Models.Database.Extensions;
using CommunityToolkit.Maui.Behaviors;
using MitaNex.Mobile.Services.Interfaces;
using Microsoft.Maui.Controls;
using CommunityToolkit.Maui.Alerts;
using Microsoft.Maui.ApplicationModel;
using Mopups.Pages;
using System.IO;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using MitaNex.Mobile.Services;
using Microsoft.Maui.Networking;

namespace MitaNex.Mobile.Sync
{
    public partial class SynchroniseService
    {
        /// <summary>
        /// Replaced on every DoSync call with that call's backgroundSyncCompleteAction argument, so
        /// it becomes null when the argument is omitted.
        /// </summary>
        private Action<bool> BackgroundSyncCompleteAction;
        private readonly IStorageService _storageService;
        /// <summary>
        /// How long a paused loop sleeps between checks of IsPaused, so resuming can take up to
        /// three seconds to take effect.
        /// </summary>
        const int PAUSE_DELAY_MS = 3000;
        const string pngExtension = "png";

        // Logging Events
        public event Action<string> SyncLogUpdated;
        /// <summary>
        /// A ConcurrentQueue, so entries can be added and read from several threads without extra
        /// locking.
        /// </summary>
        private ConcurrentQueue<string> syncLog = new ConcurrentQueue<string>();

        /// <summary>
        /// Resolved through DependencyService on every access instead of being cached in a field.
        /// </summary>
        private static IToastService ToastService
        {
            get { return DependencyService.Get<IToastService>(); }
        }

        /// <summary>
        /// Looked up through the database service on every access, so each call site gets whatever
        /// database that service holds at that moment.
        /// </summary>
        private IDatabase Database
        {
            get { return DependencyService.Get<IDatabaseService>().Database; }
        }

        /// <summary>
        /// The cloud client is resolved on each use; every Post and Get below goes through this
        /// property.
        /// </summary>
        private ICloudAPIClient API
        {
            get { return DependencyService.Get<ICloudAPIClient>(); }
        }

        /// <summary>
        /// True only when the platform reports full internet access; local-network-only or
        /// constrained states count as offline. Wrappers read it to skip work, and every
        /// CompleteSync call passes its current value.
        /// </summary>
        public bool CanConnect => Connectivity.NetworkAccess == NetworkAccess.Internet;

        /// <summary>
        /// Polled by the upload loops; while true they sleep in PAUSE_DELAY_MS steps instead of
        /// sending data.
        /// </summary>
        private bool IsPaused { get; set; }

        /// <summary>
        /// Read by SyncAllDocumentsFromCloudAsync to decide whether to release the keep-screen-on
        /// flag, and by SyncDocumentAsync to decide whether to start the first document phase.
        /// </summary>
        public bool IsFullSyncRunning { get; private set; }

        /// <summary>
        /// Created fresh at the start of each DoSync run, so Cancel always targets the most recent
        /// run.
        /// </summary>
        private CancellationTokenSource syncCancellationTokenSource;

        /// <summary>
        /// True for the whole of SyncAllDocumentsFromCloudAsync; SyncDocumentAsync checks it so it
        /// does not start a document phase while a bulk download is under way.
        /// </summary>
        private bool IsAllDocsSyncRunning { get; set; }

        /// <summary>
        /// Checked together with IsFullSyncRunning before the screen is allowed to sleep again
        /// after a bulk document download.
        /// </summary>
        public bool IsBackgroundSyncRunning { get; set; }

        private bool FormSubmissionRequested { get; set; }

        public SynchroniseService()
        {
            // The storage service is resolved once here and kept, unlike the database, API and
            // toast services, which are looked up on each access.
            _storageService = DependencyService.Get<IStorageService>();
        }

        public ConcurrentQueue<string> SyncLog
        {
            get
            {
                // The lock only guards handing out the reference; callers receive the live queue
                // and rely on its own thread safety for reads.
                lock (this)
                {
                    return syncLog;
                }
            }
        }

        /// <summary>
        /// Holds operations deferred because another sync held FullSyncSemaphore;
        /// SyncDataCollectorSubmissionRemovalAsync adds to it and CompleteSyncQueueAsync drains it
        /// in first-in, first-out order.
        /// </summary>
        ConcurrentQueue<Func<Task<SyncStatus>>> FurtherSyncQueue = new ConcurrentQueue<Func<Task<SyncStatus>>>();

        /// <summary>
        /// Does nothing before the first DoSync. Otherwise it signals the current run's token,
        /// which stops the DoSync loop and the operations that check it. Wrapper methods that
        /// create their own token sources are not reached by this.
        /// </summary>
        public void Cancel()
        {
            LocalDiagnostics.LogEvent("Cancelling Sync");
            syncCancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// Only sets the flag; in-flight requests finish, and loops that check IsPaused stop at
        /// their next check.
        /// </summary>
        public void Pause()
        {
            string text = "Pausing Sync";
            LocalDiagnostics.LogEvent(text);
            AppendToSyncLog(text);

            IsPaused = true;
        }

        public void UnPause()
        {
            string text = "Resuming Sync";
            LocalDiagnostics.LogEvent(text);
            AppendToSyncLog(text);

            IsPaused = false;
        }

        /// <summary>
        /// Builds one queue of operations and runs it to the end. firstTime wins over
        /// syncSubmissionsOnly when both are true, and anything else gets the full sync.
        /// completionAction receives the combined status exactly once, whether the run finished,
        /// was cancelled or threw.
        /// </summary>
        public async Task DoSync(bool firstTime, bool syncSubmissionsOnly,
                                 Action<int> confirmDocDownload = null,
                                 Func<AppType, int, bool, Task> recordUpdatedAction = null,
                                 Action<bool> backgroundSyncCompleteAction = null,
                                 Action<SyncStatus> completionAction = null)
        {
            BackgroundSyncCompleteAction = backgroundSyncCompleteAction;

            // The overall status that every operation's result is added into.
            SyncStatus syncStatus = SyncStatus.StartSync("DoSync");

            try
            {
                // A new source per run means a cancel from an earlier run does not carry over, and
                // Cancel acts on this run.
                syncCancellationTokenSource = new CancellationTokenSource();
                CancellationToken cancellationToken = syncCancellationTokenSource.Token;

                // A local queue, so two overlapping DoSync calls keep separate task lists. They
                // still share the cancellation source and the callback field.
                ConcurrentQueue<Func<Task<SyncStatus>>> syncQueue = new();

                // Only the delegates are queued here; no operation starts until the loop below
                // invokes it.
                if (firstTime)
                {
                    EnqueueFirstTimeSyncTasks(syncQueue, confirmDocDownload, recordUpdatedAction, cancellationToken);
                }
                else if (syncSubmissionsOnly)
                {
                    EnqueueSubmissionSyncTasks(syncQueue, recordUpdatedAction, cancellationToken);
                }
                else
                {
                    EnqueueFullSyncTasks(syncQueue, confirmDocDownload, recordUpdatedAction, cancellationToken);
                }

                Func<Task<SyncStatus>> operationFunc;
                // Runs strictly one operation at a time. The loop stops when the queue is empty,
                // cancellation is requested, or a fatal status has been folded in. Because
                // TryDequeue runs first, the item taken on the stopping pass is discarded without
                // running.
                while (syncQueue.TryDequeue(out operationFunc) && !cancellationToken.IsCancellationRequested && !syncStatus.IsFatal)
                {
                    // The string is turned into a named per-step SyncStatus through the type's
                    // implicit conversion, and the operation's own result is added onto it before
                    // it joins the total.
                    SyncStatus newSyncStatus = "DoSync";
                    newSyncStatus += await operationFunc();

                    syncStatus += newSyncStatus;
                }
            }
            catch (Exception e)
            {
                // An exception escaping an operation ends the loop at that point, and the
                // remaining queued operations are not run.
                syncStatus.RecordException(e);
            }

            // Invoked after the catch, so callers get a status even for a failed or cancelled run;
            // a null callback is skipped.
            completionAction?.Invoke(syncStatus);
        }

        /// <summary>
        /// Submissions-only run: global data fields are refreshed with the global-only flag first,
        /// then pending submissions are uploaded.
        /// </summary>
        private void EnqueueSubmissionSyncTasks(
            ConcurrentQueue<Func<Task<SyncStatus>>> syncQueue,
            Func<AppType, int, bool, Task> recordUpdatedAction,
            CancellationToken token)
        {
            syncQueue.Enqueue(() => SyncGlobalDataFieldsFromCloudAsync(token, syncGlobalOnly: true));
            syncQueue.Enqueue(() => SyncDataCollectorSubmissionsToCloudAsync(token, recordUpdatedAction));
        }

        /// <summary>
        /// Full run order: sort-order upload, global fields, apps and documents, read receipts and
        /// favourites, submission removals, users, then submission and media uploads before the
        /// matching downloads. Sort orders, the app list refresh, alerts, assignment uploads and
        /// the support log come last. Reordering changes which side's changes are sent or fetched
        /// first.
        /// </summary>
        private void EnqueueFullSyncTasks(
            ConcurrentQueue<Func<Task<SyncStatus>>> syncQueue,
            Action<int> confirmDocDownload,
            Func<AppType, int, bool, Task> recordUpdatedAction,
            CancellationToken token)
        {
            // Upload options
            syncQueue.Enqueue(() => SyncAppSortOrdersToCloudAsync(token));

            // Download
            syncQueue.Enqueue(() => SyncGlobalDataFieldsFromCloudAsync(token, syncGlobalOnly: false));
            syncQueue.Enqueue(() => SyncDataCollectorAppsFromCloudAsync(token, recordUpdatedAction));
            syncQueue.Enqueue(() => SyncAppSortOrdersToCloudAsync(token));
            syncQueue.Enqueue(() => SyncDocumentDistributorDocumentsToCloudAsync(token));
            syncQueue.Enqueue(() => SyncDocumentDistributorAppsFromCloudAsync(token, recordUpdatedAction));
            syncQueue.Enqueue(() => SyncPendingDocumentCountFromCloudAsync(token, confirmDocDownload));
            syncQueue.Enqueue(() => SyncDocumentReadReceiptsFromCloudAsync(token));
            syncQueue.Enqueue(() => SyncDocumentReadReceiptsToCloudAsync(token, recordUpdatedAction));
            syncQueue.Enqueue(() => SyncDocumentFavouritesToCloudAsync(token));
            syncQueue.Enqueue(() => SyncDocumentFavouritesFromCloudAsync(token, recordUpdatedAction));
            syncQueue.Enqueue(() => SyncDataCollectorSubmissionRemovalsToCloudAsync(token));
            syncQueue.Enqueue(() => SyncAppUsersFromCloudAsync(token));
            // Submissions go up before SyncDataCollectorSubmissionsFromCloudAsync runs at the
            // later step, so local edits are sent before the cloud copies are read back.
            syncQueue.Enqueue(() => SyncDataCollectorSubmissionsToCloudAsync(token, recordUpdatedAction));
            syncQueue.Enqueue(() => SyncPrimaryAppSubmissionStatusesFromCloudAsync(token));
            syncQueue.Enqueue(() => SyncDataCollectorSubmissionMediaUpdatesToCloudAsync(token, recordUpdatedAction: recordUpdatedAction));
            syncQueue.Enqueue(() => SyncDataCollectorSubmissionMediaToCloudAsync(token, recordUpdatedAction));
            syncQueue.Enqueue(() => SyncDataCollectorSubmissionsFromCloudAsync(token, recordUpdatedAction));
            syncQueue.Enqueue(() => SyncDataCollectorSubmissionMediaFromCloudAsync(token));
            syncQueue.Enqueue(() => SyncAppSortOrdersFromCloudAsync(token));
            syncQueue.Enqueue(() => SyncAppSortOrdersToCloudAsync(token));
            // Tells the UI callback to refresh the document app list after sort orders have been
            // fetched and sent.
            syncQueue.Enqueue(() => RefreshAppList(recordUpdatedAction));
            syncQueue.Enqueue(() => SyncAlertsFromCloudAsync(token));
            syncQueue.Enqueue(() => SyncAlertReceivedReceiptsFromCloudAsync(token));
            syncQueue.Enqueue(() => SyncAlertReceivedReceiptsToCloudAsync(token));
            syncQueue.Enqueue(() => SyncAlertReadReceiptsFromCloudAsync(token));
            syncQueue.Enqueue(() => SyncAlertReadReceiptsToCloudAsync(token, recordUpdatedAction));
            // We shouldn't need to download these directly as these are are downloaded implicitly
            syncQueue.Enqueue(() => SyncDocumentDistributorAssignmentsToCloudAsync(token));
            syncQueue.Enqueue(() => SyncDataCollectorAssignmentsToCloudAsync(token));
            // Only the full run uploads the support log, and it runs last, after every data
            // operation.
            syncQueue.Enqueue(() => SyncSupportLogToCloudAsync(token));
        }

        /// <summary>
        /// First-run order starts by downloading sort orders, global fields and app users before
        /// any apps, so the later steps have that data locally. The support log upload is not part
        /// of it.
        /// </summary>
        private void EnqueueFirstTimeSyncTasks(
            ConcurrentQueue<Func<Task<SyncStatus>>> syncQueue,
            Action<int> confirmDocDownload,
            Func<AppType, int, bool, Task> recordUpdatedAction,
            CancellationToken token)
        {
            syncQueue.Enqueue(() => SyncAppSortOrdersFromCloudAsync(token));
            syncQueue.Enqueue(() => SyncGlobalDataFieldsFromCloudAsync(token, false));
            syncQueue.Enqueue(() => SyncAppUsersFromCloudAsync(token));
            syncQueue.Enqueue(() => SyncDataCollectorAppsFromCloudAsync(token, recordUpdatedAction));
            syncQueue.Enqueue(() => SyncDocumentDistributorDocumentsToCloudAsync(token));
            syncQueue.Enqueue(() => SyncDocumentDistributorAppsFromCloudAsync(token, recordUpdatedAction));
            syncQueue.Enqueue(() => SyncPendingDocumentCountFromCloudAsync(token, confirmDocDownload));
            syncQueue.Enqueue(() => SyncDocumentReadReceiptsFromCloudAsync(token));
            syncQueue.Enqueue(() => SyncDocumentReadReceiptsToCloudAsync(token, recordUpdatedAction));
            syncQueue.Enqueue(() => SyncDocumentFavouritesToCloudAsync(token));
            syncQueue.Enqueue(() => SyncDocumentFavouritesFromCloudAsync(token, recordUpdatedAction));
            syncQueue.Enqueue(() => SyncAppSortOrdersFromCloudAsync(token));
            syncQueue.Enqueue(() => SyncAppSortOrdersToCloudAsync(token));
            syncQueue.Enqueue(() => RefreshAppList(recordUpdatedAction));
            syncQueue.Enqueue(() => SyncDataCollectorSubmissionRemovalsToCloudAsync(token));
            syncQueue.Enqueue(() => SyncDataCollectorSubmissionsToCloudAsync(token, recordUpdatedAction));
            syncQueue.Enqueue(() => SyncPrimaryAppSubmissionStatusesFromCloudAsync(token));
            syncQueue.Enqueue(() => SyncDataCollectorSubmissionMediaUpdatesToCloudAsync(token, recordUpdatedAction: recordUpdatedAction));
            syncQueue.Enqueue(() => SyncDataCollectorSubmissionMediaToCloudAsync(token, recordUpdatedAction));
            syncQueue.Enqueue(() => SyncDataCollectorSubmissionsFromCloudAsync(token, recordUpdatedAction));
            syncQueue.Enqueue(() => SyncDataCollectorSubmissionMediaFromCloudAsync(token));
            syncQueue.Enqueue(() => SyncAlertsFromCloudAsync(token));
            syncQueue.Enqueue(() => SyncAlertReceivedReceiptsFromCloudAsync(token));
            syncQueue.Enqueue(() => SyncAlertReceivedReceiptsToCloudAsync(token));
            syncQueue.Enqueue(() => SyncAlertReadReceiptsFromCloudAsync(token));
            syncQueue.Enqueue(() => SyncAlertReadReceiptsToCloudAsync(token, recordUpdatedAction));
            // We shouldn't need to download these directly as these are are downloaded implicitly
            syncQueue.Enqueue(() => SyncDocumentDistributorAssignmentsToCloudAsync(token));
            syncQueue.Enqueue(() => SyncDataCollectorAssignmentsToCloudAsync(token));
        }

        /// <summary>
        /// Makes no network call and only raises the record-updated callback. It still completes
        /// its status with current connectivity.
        /// </summary>
        private async Task<SyncStatus> RefreshAppList(Func<AppType, int, bool, Task> recordUpdatedAction)
        {
            SyncStatus result = SyncStatus.StartSync("RefreshAppList");

            // Passes DocumentDistributor with id -1 and false; with no callback the
            // null-coalescing falls back to a completed task, so this just returns.
            await (recordUpdatedAction?.Invoke(AppType.DocumentDistributor, -1, false) ?? Task.CompletedTask);

            result.CompleteSync(CanConnect);
            return result;
        }

        /// <summary>
        /// Uploads a zipped diagnostics bundle, but only when the stored configuration has
        /// SendSupportLog set. Afterwards it clears that flag so the next sync does not send the
        /// bundle again.
        /// </summary>
        private async Task<SyncStatus> SyncSupportLogToCloudAsync(CancellationToken cancellationToken)
        {
            AppendToSyncLog("Syncing Support Log To Cloud");

            SyncStatus result = SyncStatus.StartSync("SyncSupportLogToCloudAsync");
            try
            {
                // This delay takes the token, so cancelling while paused throws a cancellation
                // exception, which the general catch records.
                while (IsPaused && !cancellationToken.IsCancellationRequested)
                {
                    await Task.Delay(PAUSE_DELAY_MS, cancellationToken);
                }

                await Database.ReadConfigurationAsync();
                var Configuration = await Database.ReadConfigurationAsync();
                // The == true comparison also treats a null configuration as "do not send".
                if (Configuration?.SendSupportLog == true)
                {
                    // Gathering Support Log information
                    string filePath = _storageService.ZipDiagnostics(ApplicationVariable.CurrentUserName);
                    // The whole zip is read into memory and sent as the request's Content bytes.
                    byte[] documentBytes = File.ReadAllBytes(filePath);

                    SupportLogRequestModel apiQuery = new()
                    {
                        Username = ApplicationVariable.CurrentUserName,
                        Content = documentBytes,
                        FileName = Path.GetFileName(filePath),
                        MimeType = "application/zip"
                    };

                    // If this post throws, the flag stays set and the zip is not deleted, so the
                    // upload is tried again on a later sync.
                    await API.Post(apiQuery);

                    // The flag is cleared before the file is deleted, so a failing delete does not
                    // cause a second upload.
                    await Database.SetSendSupportLog(false);
                    _storageService.DeleteFile(filePath);
                }
            }
            catch (HttpRequestException HttpRequestException)
            {
                // Network failures use the single-argument RecordException, while other errors
                // below pass false as the second argument.
                AppendToSyncLog("Failure", HttpRequestException);
                result.RecordException(HttpRequestException);
            }
            catch (Exception e)
            {
                AppendToSyncLog("Error", e);
                result.RecordException(e, false);
            }

            // Written on both success and failure; the failure detail was already logged in the
            // catch.
            AppendToSyncLog("Synced Support Log To Cloud");
            result.CompleteSync(CanConnect);
            return result;
        }

        /// <summary>
        /// Uploads every locally added document still marked for upload and clears the mark on each
        /// one the API accepts. A document whose insert reports no success stays pending for the
        /// next sync.
        /// </summary>
        private async Task<SyncStatus> SyncDocumentDistributorDocumentsToCloudAsync(CancellationToken cancellationToken)
        {
            AppendToSyncLog("Syncing Document Distributor Documents To Cloud");

            SyncStatus result = SyncStatus.StartSync("SyncDocumentDistributorDocumentsToCloudAsync");
            try
            {
                // The pending list is fetched once, before the loop; documents added during the
                // loop wait for the next run.
                foreach (var document in await Database.GetPendingDocumentDistributorDocumentsAsync())
                {
                    while (IsPaused && !cancellationToken.IsCancellationRequested)
                    {
                        // This delay takes no token, so a cancel issued while paused is noticed
                        // only when the current three-second delay ends.
                        await Task.Delay(PAUSE_DELAY_MS);
                    }

                    // Marks the status as cancelled rather than failed and leaves the remaining
                    // documents pending.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        result.Cancelled = true;
                        break;
                    }

                    // Upload document
                    int documentDistributorId = await Database.GetDocumentDistributorIdAsync(document.DocumentDistributorReferenceId);
                    // The file bytes are read through a freshly resolved storage service, keyed by
                    // user name, numeric distributor id and document reference.
                    byte[] documentBytes = DependencyService.Get<IStorageService>().GetDocument(ApplicationVariable.CurrentUserName, documentDistributorId, document.DocumentReferenceID);
                    DocumentUploadRequestModel apiQuery = Mapper.ToAPIRequest(document, documentBytes, documentDistributorId, document.DocumentDistributorReferenceId);

                    var insertResult = await API.Post<DocumentUploadRequestModel, DocumentInsertResult>(apiQuery);
                    // An exception anywhere in the loop skips every later document, while a
                    // non-success result skips only this one.
                    if (insertResult.Success)
                    {
                        // Set document to not require upload
                        document.RequiresUpload = false;
                        // Persisting with RequiresUpload cleared keeps the document out of the
                        // next pending list.
                        await Database.PersistDocument(document);
                    }
                }
            }
            catch (HttpRequestException HttpRequestException)
            {
                AppendToSyncLog("Failure", HttpRequestException);
                result.RecordException(HttpRequestException);
            }
            catch (Exception e)
            {
                AppendToSyncLog("Error", e);
                result.RecordException(e, false);
            }

            AppendToSyncLog("Synced Document Distributor Documents To Cloud");

            result.CompleteSync(CanConnect);
            return result;
        }

        /// <summary>
        /// Standalone removal upload. When offline it skips. Otherwise it waits up to 50 ms for
        /// FullSyncSemaphore; if it gets it, the upload runs now. If not, the same method is queued
        /// in FurtherSyncQueue, so the returned status covers only the deferral.
        /// </summary>
        public async Task<SyncStatus> SyncDataCollectorSubmissionRemovalAsync()
        {
            SyncStatus result = SyncStatus.StartSync("SyncDataCollectorSubmissionRemovalAsync");
            if (!CanConnect)
            {
                result.SkipSync();
            }
            else if (FullSyncSemaphore.WaitOne(50))
            {
                try
                {
                    CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
                    // Gets its own token source, so Cancel does not reach this upload.
                    result += await SyncDataCollectorSubmissionRemovalsToCloudAsync(cancellationTokenSource.Token);
                }
                catch (Exception e)
                {
                    result.RecordException(e, false);
                }

                // Every exception is caught above, so the semaphore is always released once taken.
                FullSyncSemaphore.Release();
            }
            else
            {
                // The queued delegate calls this method again, so when drained it repeats the
                // connectivity and semaphore checks and can be deferred again.
                FurtherSyncQueue.Enqueue(() => SyncDataCollectorSubmissionRemovalAsync());
            }

            result.CompleteSync(CanConnect);
            return result;
        }

        /// <summary>
        /// This wrapper and the four after it share one shape: skip when offline, otherwise run one
        /// upload with a new token source and add its status. This one and the next two record
        /// errors with the default overload; the assignment wrappers pass false.
        /// </summary>
        public async Task<SyncStatus> SyncAlertReadConfirmationAsync()
        {
            SyncStatus result = SyncStatus.StartSync("SyncAlertReadConfirmationAsync");
            if (!CanConnect)
            {
                result.SkipSync();
            }
            else
            {
                try
                {
                    // The new source is never signalled, so this upload runs to its end regardless
                    // of Cancel.
                    CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
                    result += await SyncAlertReadReceiptsToCloudAsync(cancellationTokenSource.Token);
                }
                catch (Exception e)
                {
                    result.RecordException(e);
                }
            }

            result.CompleteSync(CanConnect);
            return result;
        }

        /// <summary>
        /// Uploads locally recorded document read receipts on demand, outside the queued sync
        /// order.
        /// </summary>
        public async Task<SyncStatus> SyncDocumentReadConfirmationAsync()
        {
            SyncStatus result = SyncStatus.StartSync("SyncDocumentReadConfirmationAsync");
            if (!CanConnect)
            {
                result.SkipSync();
            }
            else
            {
                try
                {
                    CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
                    result += await SyncDocumentReadReceiptsToCloudAsync(cancellationTokenSource.Token);
                }
                catch (Exception e)
                {
                    result.RecordException(e);
                }
            }

            result.CompleteSync(CanConnect);
            return result;
        }

        /// <summary>
        /// Sends favourite changes immediately instead of waiting for the next full sync.
        /// </summary>
        public async Task<SyncStatus> SyncDocumentFavouriteAsync()
        {
            SyncStatus result = SyncStatus.StartSync("SyncDocumentFavouriteAsync");
            if (!CanConnect)
            {
                result.SkipSync();
            }
            else
            {
                try
                {
                    CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
                    result += await SyncDocumentFavouritesToCloudAsync(cancellationTokenSource.Token);
                }
                catch (Exception e)
                {
                    result.RecordException(e);
                }
            }

            result.CompleteSync(CanConnect);
            return result;
        }

        /// <summary>
        /// Errors here are recorded with false, like the removal wrapper, rather than with the
        /// default overload.
        /// </summary>
        public async Task<SyncStatus> SyncDocumentDistributorAssignmentsAsync()
        {
            SyncStatus result = SyncStatus.StartSync("SyncDocumentDistributorAssignmentsAsync");
            if (!CanConnect)
            {
                result.SkipSync();
            }
            else
            {
                try
                {
                    CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
                    result += await SyncDocumentDistributorAssignmentsToCloudAsync(cancellationTokenSource.Token);
                }
                catch (Exception e)
                {
                    result.RecordException(e, false);
                }
            }

            result.CompleteSync(CanConnect);
            return result;
        }

        /// <summary>
        /// Same shape as the document distributor assignment wrapper, for data collector
        /// assignments.
        /// </summary>
        public async Task<SyncStatus> SyncDataCollectorAssignmentsAsync()
        {
            SyncStatus result = SyncStatus.StartSync("SyncDataCollectorAssignmentsAsync");
            if (!CanConnect)
            {
                result.SkipSync();
            }
            else
            {
                try
                {
                    CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
                    result += await SyncDataCollectorAssignmentsToCloudAsync(cancellationTokenSource.Token);
                }
                catch (Exception e)
                {
                    result.RecordException(e, false);
                }
            }

            result.CompleteSync(CanConnect);
            return result;
        }

        /// <summary>
        /// Downloads every unsynced document with at most three downloads running at once, keeping
        /// the screen awake meanwhile. It adds one task to the shared progress tracker for the
        /// whole batch.
        /// </summary>
        public async Task<SyncStatus> SyncAllDocumentsFromCloudAsync(CancellationToken cancellationToken)
        {
            AppendToSyncLog("Syncing All Documents From Cloud");

            SyncStatus result = SyncStatus.StartSync("SyncAllDocumentsFromCloudAsync");

            // Set before the try and reset after both catches, so SyncDocumentAsync sees it for
            // the whole download, even when it fails.
            IsAllDocsSyncRunning = true;
            try
            {
                var pendingDocs = await Database.GetUnsyncedDocumentsAsync();

                Queue<Task<SyncStatus>> tasksQueue = new Queue<Task<SyncStatus>>();

                var downloadsCount = 0;
                var tracker = DependencyService.Get<ISyncProgressTracker>();
                // A single increment for the batch, matched by the single decrement after the
                // catches, rather than one per document.
                tracker.IncrementTaskCount(1);

                foreach (var documentQueue in pendingDocs)
                {
                    // Queued on the main thread once per pending document; repeating the call has
                    // the same effect as setting it once.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        DeviceDisplay.Current.KeepScreenOn = true;
                    });

                    if (cancellationToken.IsCancellationRequested)
                    {
                        result.Cancelled = true;
                        break;
                    }

                    downloadsCount++;
                    // Calling the async method starts the download straight away; the queue only
                    // keeps the running tasks so they can be awaited in order.
                    tasksQueue.Enqueue(
                        SyncDocumentDistributorDocumentFromCloudAsync(
                            documentQueue.DocumentReferenceID,
                            documentQueue.DocumentDistributorReferenceId,
                            documentQueue.AppID,
                            cancellationToken));

                    // Caps concurrency at three. With five documents, 1 to 3 start, then document
                    // 1 is awaited (count 2); document 4 starts and document 2 is awaited;
                    // document 5 starts and document 3 is awaited. The drain below then awaits 4
                    // and 5.
                    if (downloadsCount >= 3)
                    {
                        await tasksQueue.Dequeue();
                        downloadsCount--;
                    }
                }
                // Waits for the downloads still running after the loop, including after a cancel
                // break, so none is left running when the method returns.
                while (tasksQueue.Count > 0)
                {
                    await tasksQueue.Dequeue();
                }
            }
            catch (HttpRequestException HttpRequestException)
            {
                result.RecordException(HttpRequestException);
            }
            catch (Exception e)
            {
                result.RecordException(e, false);
            }

            // Cleared even after an exception, so later SyncDocumentAsync calls are not blocked
            // from starting their document phase.
            IsAllDocsSyncRunning = false;

            // Switch off the KeepScreenOn fuction
            if (!IsFullSyncRunning && !IsBackgroundSyncRunning)
            {
                // The screen is allowed to sleep again only when no full or background sync still
                // needs it.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    DeviceDisplay.Current.KeepScreenOn = false;
                });
            }
            var progressTracker = DependencyService.Get<ISyncProgressTracker>();
            // Decremented after the catches, so it balances the increment above even when the
            // download fails.
            progressTracker.DecrementTaskCount();

            result.CompleteSync(CanConnect);

            AppendToSyncLog("Synced All Documents From Cloud");
            return result;
        }

        /// <summary>
        /// Fetches one document from the api/Documents endpoint and stores it locally ahead of
        /// everything else. It then runs the first document phase if no full or bulk document sync
        /// is running, and drains FurtherSyncQueue.
        /// </summary>
        public async Task<SyncStatus> SyncDocumentAsync(string documentReferenceId, string documentDistributorReferenceId, int documentDistributorId)
        {
            SyncStatus result = SyncStatus.StartSync("SyncDocumentAsync");
            if (!CanConnect)
            {
                result.SkipSync();
            }
            else
            {
                try
                {
                    CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
                    // ContinueWith with an async lambda yields a task of a task; the Unwrap below
                    // is what makes the outer await wait for the inner work too.
                    var task = API.Get<DocumentFilter, FolderDocument>(new DocumentFilter()
                    {
                        DocumentDistributorID = documentDistributorId,
                        DocumentReferenceID = documentReferenceId
                    }, $"api/Documents")
                        .ContinueWith(async previousResponseTask =>
                        {
                            // Once we have a response the document can be inserted as a priority onto the database
                            var responseResult = await previousResponseTask;

                            // A null response stores nothing but still lets the follow-up phases
                            // run.
                            if (responseResult != null)
                            {
                                // Passes null as the second mapping argument and tags the
                                // documents with the caller's distributor reference before each is
                                // persisted.
                                var documents = Mapper.ToDocumentDistributorDocumentModel(responseResult, null,
                                    documentDistributorReferenceId);
                                foreach (var document in documents)
                                    await Database.PersistDocument(document);
                            }

                            // Checks both flags, so a document fetched while a full or bulk
                            // document sync is running does not start a second document phase.
                            if (!cancellationTokenSource.IsCancellationRequested &&
                                !(IsAllDocsSyncRunning || IsFullSyncRunning))
                            { // If the documents screen is waiting for the document, we don't want to start a full sync
                              // However if it isn't waiting, for whatever reason, then this picks it up anyway
                                result += await FirstDocumentSyncPhaseAsync(cancellationTokenSource.Token);
                            }
                            // Runs whether or not the first phase ran, so deferred removal uploads
                            // are still sent after a priority document fetch.
                            result += await CompleteSyncQueueAsync(cancellationTokenSource.Token);
                        });

                    // Awaiting the unwrapped task lets exceptions from the response or the
                    // database writes reach the catch below.
                    await task.Unwrap();
                }
                catch (Exception e)
                {
                    result.RecordException(e);
                }
            }

            result.CompleteSync(CanConnect);
            return result;
        }

        /// <summary>
        /// Downloads a single document by path on demand when online. It records failures in the
        /// returned status and does not rethrow them.
        /// </summary>
        public async Task<SyncStatus> SyncToolTipDocumentAsync(string documentReferenceId, string appReferenceId, bool fromDataCollector)
        {
            SyncStatus result = SyncStatus.StartSync("SyncToolTipDocumentAsync");

            if (!CanConnect)
            {
                result.SkipSync();
            }
            else
            {
                try
                {
                    CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

                    // Task.Run moves the download off the calling thread, typically the UI thread,
                    // and this method then awaits it.
                    var downloadTask = Task.Run(async () =>
                        await SyncDocumentFromPathAsync(cancellationTokenSource.Token, documentReferenceId, appReferenceId, fromDataCollector));

                    result += await downloadTask;
                }
                catch (Exception e)
                {
                    result.RecordException(e);
                }
            }

            result.CompleteSync(CanConnect);
            return result;
        }

        /// <summary>
        /// Drains the deferred operations in order, stopping on cancellation or a fatal status, and
        /// returns their combined status.
        /// </summary>
        private async Task<SyncStatus> CompleteSyncQueueAsync(CancellationToken cancellationToken)
        {
            SyncStatus result = SyncStatus.StartSync("Complete Sync Queue");
            try
            {
                // With an empty queue, the method just completes its status with current
                // connectivity.
                if (!FurtherSyncQueue.IsEmpty)
                {
                    Func<Task<SyncStatus>> operationFunc;
                    while (FurtherSyncQueue.TryDequeue(out operationFunc) && !cancellationToken.IsCancellationRequested
                                                                           && !result.IsFatal)
                    {
                        // The running result is copied, the operation's status is added to the
                        // copy, and the copy is stored back.
                        SyncStatus newResult = result;
                        newResult += await operationFunc();

                        result = newResult;
                    }
                }
            }
            catch(Exception e)
            {
                // Exceptions are only logged here and not recorded in the returned status, so
                // callers see the status as it stood before the failure.
                Logging.LogException(e);
            }

            result.CompleteSync(CanConnect);
            return result;
        }
    }
}
