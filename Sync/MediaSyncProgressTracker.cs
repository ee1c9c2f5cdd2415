/*
 * Turns media uploads into a progress fraction from 0 to 1 and passes it, with the submission's
 * local reference ID, to the callback given to SetViewModelCallBack. Foreground uploads report
 * through UpdateProgress, which keeps its own copy of the collection it is handed. Background
 * uploads need SetBackgroundSyncSubmissions first and then report by media key. When the
 * background list empties or an error is reported, the list is cleared and the SynchroniseService
 * from the dependency service is notified.
 */
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Interfaces;
using MitaNex.Mobile.Models.Database.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;

namespace MitaNex.Mobile.Sync
    {
    public class MediaSyncProgressTracker : IMediaSyncProgressTracker
        {
        private Func<double, string, Task> _viewModelCallBack;
        /// <summary>
        /// Working copy of the foreground collection; items are removed as they finish, and it is
        /// set to null once empty so the next call starts a fresh copy.
        /// </summary>
        private List<DataCollectorSubmissionMedia> _progressList;
        private IEnumerable<DataCollectorSubmissionMedia> _progressSource;
        private List<DataCollectorSubmissionMedia> _backgroundSyncSubmissionMediaList;
        /// <summary>
        /// Size of the background list at setup, kept as a fixed denominator while items are
        /// removed.
        /// </summary>
        private double _backgroundSyncSubmissionMediaListCount;
        private readonly object syncProgressLock = new object();

        public void SetBackgroundSyncSubmissions(IEnumerable<DataCollectorSubmissionMedia> dataCollectorSubmissionMedias)
            {
            _backgroundSyncSubmissionMediaList = new List<DataCollectorSubmissionMedia>(dataCollectorSubmissionMedias);
            _backgroundSyncSubmissionMediaListCount = _backgroundSyncSubmissionMediaList.Count;
            }

        public void SetViewModelCallBack(Func<double, string, Task> viewModelCallBack)
            {
            _viewModelCallBack = viewModelCallBack;
            }


        public void UpdateProgress(IEnumerable<DataCollectorSubmissionMedia> dataCollectorSubmissionMedias, DataCollectorSubmissionMedia dataCollectorSubmissionMedia)
            {
            // A different collection instance, even one with equal contents, discards the current
            // copy and restarts progress from nothing completed.
            if (_progressList == null || !ReferenceEquals(_progressSource, dataCollectorSubmissionMedias))
                {
                _progressSource = dataCollectorSubmissionMedias;
                _progressList = new List<DataCollectorSubmissionMedia>(dataCollectorSubmissionMedias);
                }

            // Media not in the copy, such as one already reported, is ignored and triggers no
            // callback.
            if (_progressList.Remove(dataCollectorSubmissionMedia))
                {
                // With four media and one left in the copy, progress is (4 - 1) / 4 = 0.75.
                double progress = (dataCollectorSubmissionMedias.Count() - _progressList.Count()) / (double)dataCollectorSubmissionMedias.Count();

                _viewModelCallBack?.Invoke(progress, dataCollectorSubmissionMedia.DataCollectorSubmissionLocalReferenceID);

                if (_progressList.Count == 0)
                    {
                    _progressList = null;
                    }
                }
            }

        public void UpdateBackgroundSyncProgress(string mediaUniqueKey)
            {
            lock (syncProgressLock)
                {
                LocalDiagnostics.LogEvent("MediaSyncProgressTracker UpdateProgress: " + mediaUniqueKey);

                // First throws if no listed media has this key, so a key reported a second time
                // after setup fails here.
                DataCollectorSubmissionMedia submission = _backgroundSyncSubmissionMediaList.Where(s => s.UniqueKey == mediaUniqueKey).First();

                string dataCollectorSubmissionLocalReferenceID = submission.DataCollectorSubmissionLocalReferenceID;

                _backgroundSyncSubmissionMediaList.Remove(submission);

                // With five media set up and three still listed, progress is (5 - 3) / 5 = 0.4.
                double progress = (_backgroundSyncSubmissionMediaListCount - _backgroundSyncSubmissionMediaList.Count) / _backgroundSyncSubmissionMediaListCount;

                _viewModelCallBack?.Invoke(progress, dataCollectorSubmissionLocalReferenceID);

                if (_backgroundSyncSubmissionMediaList.Count == 0)
                    {
                    _backgroundSyncSubmissionMediaList = null;

                    var syncService = DependencyService.Get<SynchroniseService>();
                    syncService?.BackgroundSyncComplete();
                    }
                }
            }

        public void BackgroundSyncError()
            {
            _backgroundSyncSubmissionMediaList = null;

            var syncService = DependencyService.Get<SynchroniseService>();
            syncService?.BackgroundSyncError();
            }
        }
    }
