/*
 * A single worker task drains a shared queue guarded by _queueLock, and _isUploading, which is
 * changed only under that lock, keeps it to one worker. The public call only enqueues media, flags
 * the SynchroniseService busy, keeps the screen on and then returns.
 */
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Interfaces;
using MitaNex.Mobile.Models.Database.Extensions;

namespace MitaNex.Mobile.Sync
{
    /// <summary>
    /// Sends the photos, sketches and videos of records just sent, one after another, while the user goes on. Each one sent
    /// moves the record's progress on (IMediaSyncProgressTracker); when all are sent, or one fails, the SynchroniseService is told.
    /// Media handed over while an upload runs are sent after it.
    /// </summary>
    public class BackgroundSyncService : IBackgroundSyncService
    {
        private readonly object _queueLock = new object();
        /// <summary>
        /// Each batch is copied out and the list cleared under the lock, so new media can be added
        /// while a batch uploads.
        /// </summary>
        private readonly List<DataCollectorSubmissionMedia> _queue = new List<DataCollectorSubmissionMedia>();
        /// <summary>
        /// Set by the first enqueue and cleared when the worker finds the queue empty or an upload
        /// fails.
        /// </summary>
        private bool _isUploading;

        public SyncStatus SyncDataCollectorSubmissionMediaToCloud(IEnumerable<DataCollectorSubmissionMedia> toSubmit, bool canConnect)
        {
            SyncStatus result = SyncStatus.StartSync(nameof(SyncDataCollectorSubmissionMediaToCloud));
            var media = toSubmit?.ToList() ?? new List<DataCollectorSubmissionMedia>();
            var syncService = DependencyService.Get<SynchroniseService>();

            // Offline, no media, or no registered SynchroniseService: nothing is queued and the
            // result records a skip.
            if (!canConnect || media.Count == 0 || syncService == null)
            {
                result.SkipSync();
                result.CompleteSync(canConnect);
                return result;
            }

            bool start;
            lock (_queueLock)
            {
                // Skips media whose UniqueKey is already waiting; the batch being sent is not
                // checked.
                _queue.AddRange(media.Where(m => !_queue.Any(q => q.UniqueKey == m.UniqueKey)));
                start = !_isUploading;
                _isUploading = true;
            }

            syncService.IsBackgroundSyncRunning = true;
            MainThread.BeginInvokeOnMainThread(() =>
            {
                DeviceDisplay.Current.KeepScreenOn = true;
            });

            // Only the call that switched _isUploading on starts a worker; other calls just add to
            // the queue.
            if (start)
            {
                Task.Run(() => UploadQueueAsync(syncService));
            }

            result.RecordEvent($"{media.Count} media handed to the background upload");
            result.CompleteSync(canConnect);
            return result;
        }

        private async Task UploadQueueAsync(SynchroniseService syncService)
        {
            var tracker = DependencyService.Get<IMediaSyncProgressTracker>();

            while (true)
            {
                List<DataCollectorSubmissionMedia> batch;
                lock (_queueLock)
                {
                    if (_queue.Count == 0)
                    {
                        _isUploading = false;
                        return;
                    }

                    // Takes everything queued so far as one batch, and later media form the next
                    // batch.
                    batch = _queue.ToList();
                    _queue.Clear();
                }

                syncService.IsBackgroundSyncRunning = true;
                tracker.SetBackgroundSyncSubmissions(batch);

                foreach (var media in batch)
                {
                    try
                    {
                        await syncService.UploadDataCollectorSubmissionMediaAsync(media);
                    }
                    catch (Exception e)
                    {
                        // What is left is sent by a later sync
                        Logging.LogException(e);
                        lock (_queueLock)
                        {
                            // Any failure drops the rest of the batch and everything queued, and
                            // the next call starts a fresh worker.
                            _queue.Clear();
                            _isUploading = false;
                        }
                        tracker.BackgroundSyncError();
                        return;
                    }

                    // Progress moves on only after a successful upload.
                    tracker.UpdateBackgroundSyncProgress(media.UniqueKey);
                }
            }
        }
    }
}
