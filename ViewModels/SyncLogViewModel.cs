/*
 * Mirrors the sync service's log into a bindable collection. Existing entries are copied once at
 * construction. New entries raised by SyncLogUpdated are buffered under a lock, and a dispatcher
 * timer flushes them to the collection on the main thread every two seconds. Dispose detaches the
 * handler and stops the timer.
 */
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Sync;
using Microsoft.Maui.Dispatching;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MitaNex.Mobile.ViewModels
{
    public class SyncLogViewModel : BaseViewModel, IDisposable
    {
        private readonly int _timerInterval = 2; // number of seconds.  Frequency to update the UI log data
        /// <summary>
        /// Shared between the event handler and the timer tick, so every access to it locks on it.
        /// </summary>
        private List<string> _pendingLogEntries;
        private readonly IDispatcherTimer _updateTimer;

        public ObservableCollection<string> SyncLogEntries { get; }

        public SyncLogViewModel()
        {
            SyncLogEntries = new ObservableCollection<string>();
            _pendingLogEntries = new List<string>();

            if (SyncService != null)
            {
                SyncService.SyncLogUpdated += OnSyncLogUpdated;
            }

            _updateTimer = Application.Current.Dispatcher.CreateTimer();

            _updateTimer.Interval = TimeSpan.FromSeconds(_timerInterval);
            _updateTimer.Tick += OnUpdateTimerElapsed;
            _updateTimer.Start();

            LoadLogEntries();
        }

        private void LoadLogEntries()
        {
            try
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    foreach (string entry in SyncService.SyncLog)
                    {
                        SyncLogEntries.Add(entry);
                    }
                });
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
            }
        }

        /// <summary>
        /// Only buffers the entry, so the collection is not touched from the thread that raises the
        /// event.
        /// </summary>
        private void OnSyncLogUpdated(string logEntry)
        {
            lock (_pendingLogEntries)
            {
                _pendingLogEntries.Add(logEntry);
            }
        }

        private void OnUpdateTimerElapsed(object sender, EventArgs e)
        {
            var entriesToAdd = new List<string>();

            lock (_pendingLogEntries)
            {
                // Copying and clearing under one lock means each entry is flushed exactly once;
                // entries that arrive during a flush wait for the next tick.
                entriesToAdd.AddRange(_pendingLogEntries);
                _pendingLogEntries.Clear();
            }

            // Skips queuing main-thread work on ticks that bring nothing new.
            if (entriesToAdd.Count > 0)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    foreach (string entry in entriesToAdd)
                    {
                        SyncLogEntries.Add(entry);
                    }
                });
            }
        }

        /// <summary>
        /// Dispose the component.  This makes sure we don't leak on message handlers.
        /// </summary>
        public void Dispose()
        {
            if (SyncService != null)
            {
                SyncService.SyncLogUpdated -= OnSyncLogUpdated;
            }

            if (_updateTimer != null)
            {
                // The timer repeats until it is stopped, so this is what ends the periodic
                // flushing.
                _updateTimer.Stop();
                _updateTimer.Tick -= OnUpdateTimerElapsed;
            }
        }
    }
}
