using MitaNex.Mobile.API;
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Enums;
using MitaNex.Mobile.Helpers;

namespace MitaNex.Mobile.Sync
{
    public partial class SynchroniseService
    {
        #region Fields

        /// <summary>
        /// The in-memory log keeps only the newest 1000 entries; the copy handed to the storage
        /// service is not trimmed here.
        /// </summary>
        private const int MAX_SYNC_LOG_ENTRIES = 1000;

        /// <summary>
        /// Held while records are sent to or fetched from the server; a removal asked for meanwhile waits in FurtherSyncQueue.
        /// </summary>
        private static readonly Semaphore FullSyncSemaphore = new Semaphore(1, 1);

        /// <summary>
        /// Sync window state, read and written only under _syncWindowLock. A window belongs to the
        /// sync whose token opened it; calls with any other token leave it alone.
        /// </summary>
        private readonly object _syncWindowLock = new object();
        private CancellationToken _syncWindowToken;
        private bool _syncWindowOpen;
        private bool _syncWindowFailed;
        private DateTime _syncWindowStartUtc;
        private DateTime? _syncWindowFromUtc;

        #endregion

        #region Background media upload

        public void BackgroundSyncComplete()
        {
            EndBackgroundSync(false);
        }

        public void BackgroundSyncError()
        {
            EndBackgroundSync(true);
        }

        /// <summary>
        /// The screen is let go only when neither an all-documents sync nor a full sync is still
        /// running; the callback runs either way.
        /// </summary>
        private void EndBackgroundSync(bool hasError)
        {
            IsBackgroundSyncRunning = false;
            AppendToSyncLog(hasError ? "Background media upload failed" : "Background media upload complete");

            if (!IsAllDocsSyncRunning && !IsFullSyncRunning)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    DeviceDisplay.Current.KeepScreenOn = false;
                });
            }

            BackgroundSyncCompleteAction?.Invoke(hasError);
        }

        #endregion

        #region Sync log

        private void AppendToSyncLog(string text, Exception exception = null)
        {
            string entry = $"{DateTimeHelper.NowCorrected():yyyy-MM-dd HH:mm:ss} {text}";
            if (exception != null)
            {
                entry += $": {exception.GetType().Name}: {exception.Message}";
            }

            SyncLog.Enqueue(entry);
            // Drops entries from the front until the queue is back at the limit, so the 1001st
            // entry pushes out the oldest one.
            while (SyncLog.Count > MAX_SYNC_LOG_ENTRIES && SyncLog.TryDequeue(out _))
            {
            }

            // A storage failure is only logged, so writing the log never fails a sync step, and
            // listeners are still told.
            try
            {
                _storageService?.AppendToSyncLog(ApplicationVariable.CurrentUserName, entry);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }

            SyncLogUpdated?.Invoke(entry);
        }

        #endregion

        #region Steps

        /// <summary>
        /// Runs one step of a sync as every step runs: logged at its start and end, its failures recorded on its status
        /// (access denied is fatal; a refusal by the API, a lost connection or any other error is not).
        /// </summary>
        private async Task<SyncStatus> RunSyncStepAsync(string processName, string description, CancellationToken cancellationToken, Func<SyncStatus, Task> step)
        {
            AppendToSyncLog("Syncing " + description);

            SyncStatus result = SyncStatus.StartSync(processName);
            try
            {
                await step(result);
            }
            catch (UnauthorizedAccessException unauthorizedAccessException)
            {
                AppendToSyncLog("Access denied", unauthorizedAccessException);
                result.RecordException(unauthorizedAccessException, true);
            }
            catch (APIException apiException)
            {
                AppendToSyncLog("Refused", apiException);
                result.RecordException(apiException, false);
            }
            catch (HttpRequestException httpRequestException)
            {
                AppendToSyncLog("Failure", httpRequestException);
                result.RecordException(httpRequestException);
            }
            catch (Exception e)
            {
                AppendToSyncLog("Error", e);
                result.RecordException(e, false);
            }

            // Any error, fatal or not, marks this sync's window failed, so its end does not move
            // the changed-since time forward and what this step missed is asked for again.
            if (result.HasErrors)
            {
                MarkSyncWindowFailed(cancellationToken);
            }

            AppendToSyncLog("Synced " + description);
            result.CompleteSync(CanConnect);
            return result;
        }

        /// <summary>
        /// Waits while the sync is paused; false (and the status marked cancelled) once the sync is cancelled.
        /// </summary>
        private async Task<bool> ContinueAsync(SyncStatus result, CancellationToken cancellationToken)
        {
            // Polls every PAUSE_DELAY_MS (3000 ms); the delay takes no token, so a cancel during a
            // pause is seen up to 3 s late.
            while (IsPaused && !cancellationToken.IsCancellationRequested)
            {
                await Task.Delay(PAUSE_DELAY_MS);
            }

            if (cancellationToken.IsCancellationRequested)
            {
                result.Cancelled = true;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Failures in the caller's callback are logged and swallowed, so they never count against
        /// the sync step.
        /// </summary>
        private async Task NotifyRecordUpdatedAsync(Func<AppType, int, bool, Task> recordUpdatedAction, AppType appType, int id, bool isDeletedApp)
        {
            if (recordUpdatedAction == null)
            {
                return;
            }

            try
            {
                await recordUpdatedAction(appType, id, isDeletedApp);
            }
            catch (Exception e)
            {
                Logging.LogException(e);
            }
        }

        #endregion

        #region Sync window

        /// <summary>
        /// The time this sync asks the server for changes from (null: everything). It is the start of the last sync that went
        /// through without a failure (Configuration.LastSuccessfulUserSyncDateTime), read once per sync when its first download runs.
        /// </summary>
        private async Task<DateTime?> ChangedSinceAsync(CancellationToken cancellationToken)
        {
            // Every download in one sync reuses the time read by the first, even if an earlier
            // step has since written the configuration.
            lock (_syncWindowLock)
            {
                if (_syncWindowOpen && _syncWindowToken == cancellationToken)
                {
                    return _syncWindowFromUtc;
                }
            }

            // Taken before the configuration is read. This is the time stored on success, so
            // server changes made while this sync runs are fetched again next time rather than
            // missed.
            DateTime startUtc = DateTimeHelper.UTCNowCorrected();
            DateTime? lastSync = (await Database.ReadConfigurationAsync())?.LastSuccessfulUserSyncDateTime;

            // Opening a window for a new token discards the failure flag of any window still open
            // for an older one.
            lock (_syncWindowLock)
            {
                _syncWindowToken = cancellationToken;
                _syncWindowOpen = true;
                _syncWindowFailed = false;
                _syncWindowStartUtc = startUtc;
                // The stored value is relabelled as UTC, not converted.
                _syncWindowFromUtc = lastSync.HasValue ? DateTime.SpecifyKind(lastSync.Value, DateTimeKind.Utc) : null;
                return _syncWindowFromUtc;
            }
        }

        /// <summary>
        /// A failure under another token, such as a single upload with its own source, does not
        /// affect this window.
        /// </summary>
        private void MarkSyncWindowFailed(CancellationToken cancellationToken)
        {
            lock (_syncWindowLock)
            {
                if (_syncWindowOpen && _syncWindowToken == cancellationToken)
                {
                    _syncWindowFailed = true;
                }
            }
        }

        /// <summary>
        /// At the end of a full sync: the next one asks only for what changed since this one started, unless a step failed.
        /// </summary>
        private async Task CloseSyncWindowAsync(CancellationToken cancellationToken)
        {
            DateTime startUtc;
            lock (_syncWindowLock)
            {
                if (!_syncWindowOpen || _syncWindowToken != cancellationToken)
                {
                    return;
                }

                // The window closes even after a failure or a cancel, so the next sync reads the
                // configuration afresh; only the saving of the time is skipped.
                _syncWindowOpen = false;
                if (_syncWindowFailed || cancellationToken.IsCancellationRequested)
                {
                    return;
                }
                startUtc = _syncWindowStartUtc;
            }

            await Database.SetLastUserSyncCompletion(startUtc);
            AppendToSyncLog($"Changes synced up to {startUtc:yyyy-MM-dd HH:mm:ss} UTC");
        }

        #endregion
    }
}
