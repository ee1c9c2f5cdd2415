/*
 * Reports the overall progress of a batch of tasks as a fraction to one registered callback.
 * IncrementTaskCount adds tasks to both the total and the remaining count, and DecrementTaskCount
 * removes one finished task. Both work under one lock and report (total - remaining) / total.
 */
using MitaNex.Mobile.Interfaces;
using System;

namespace MitaNex.Mobile.Sync
{
    public class SyncProgressTracker : ISyncProgressTracker
    {
        private System.Action<double> _viewModelCallBack;

        private readonly object syncProgressLock = new object();
        private double _totalNumberOfTasks;
        private double _remainingNumberOfTasks;

        public void SetViewModelCallBack(System.Action<double> viewModelCallBack)
        {
            _viewModelCallBack = viewModelCallBack;
        }

        public void IncrementTaskCount(double numberOfTasks)
        {
            lock (syncProgressLock)
            {
                _totalNumberOfTasks += numberOfTasks;
                _remainingNumberOfTasks += numberOfTasks;

                CallBack();
            }
        }

        public void DecrementTaskCount()
        {
            lock (syncProgressLock)
            {
                _remainingNumberOfTasks--;

                // When the last task finishes, the total is cleared and 0 is reported instead of
                // 1, so the next batch counts from an empty total.
                if (_remainingNumberOfTasks == 0)
                {
                    _totalNumberOfTasks = 0;
                    _viewModelCallBack?.Invoke(_totalNumberOfTasks);
                }
                else
                {
                    CallBack();
                }
            }
        }

        private void CallBack()
        {
            // For example, a total of 4 with 3 remaining gives (4 - 3) / 4 = 0.25; both callers
            // already hold the lock.
            var percentComplete = (_totalNumberOfTasks - _remainingNumberOfTasks) / _totalNumberOfTasks;

            _viewModelCallBack?.Invoke(percentComplete);
        }

        /// <summary>
        /// Clears both counts without notifying the callback.
        /// </summary>
        public void Reset()
        {
            lock (syncProgressLock)
            {
                _totalNumberOfTasks = 0;
                _remainingNumberOfTasks = 0;
            }
        }
    }
}
