/*
 * Contract for tracking media sync progress. A view-model callback is awaited with a double and a
 * string. Foreground updates pass the whole media set plus the current item. Background sync is
 * tracked by media unique key and has its own error signal.
 */
using MitaNex.Mobile.Models.Database.Extensions;

namespace MitaNex.Mobile.Interfaces
{
    internal interface IMediaSyncProgressTracker
    {
        void UpdateProgress(IEnumerable<DataCollectorSubmissionMedia> dataCollectorSubmissionMedias, DataCollectorSubmissionMedia dataCollectorSubmissionMedia);
        void SetViewModelCallBack(Func<double, string, Task> viewModelCallBack);
        void SetBackgroundSyncSubmissions(IEnumerable<DataCollectorSubmissionMedia> toSubmit);
        void UpdateBackgroundSyncProgress(string mediaUniqueKey);
        void BackgroundSyncError();
    }
}
