/*
 * Runs one-shot countdowns for timer fields and records the device location when each one ends.
 * StartTimer(TimerValue) saves the timer through TimerDatabase before scheduling it, and
 * StartAllTimers reschedules every saved incomplete timer using remaining seconds computed from
 * its stored start data. Each tick calls CompleteTimerAsync, which claims the id from the shared
 * running list, asks for permission and a location fix on the main thread, and stores the result.
 * The running list stops an id from being scheduled twice until its tick has claimed it.
 */
namespace MitaNex.Mobile.Timers
{
    using MitaNex.Mobile.Diagnostics;
    using MitaNex.Mobile.Models.Database.Timer;
    using MitaNex.Mobile.Models.Domain.Forms;
    using Microsoft.Maui.Devices.Sensors;
    using System;
    using System.Collections.Generic;

    public class TimerFieldTimer
    {
        /// <summary>
        /// Shared instance; it owns one TimerDatabase, so creating it opens the database and runs
        /// the cleanup.
        /// </summary>
        public static TimerFieldTimer Current { get; } = new TimerFieldTimer();

        private List<Guid> _runningTimers = new List<Guid>();
        private TimerDatabase _database = new TimerDatabase();

        public TimerFieldTimer()
        {
        }

        public void StartAllTimers()
        {
            foreach (TimerLocation incompleteTimer in _database.GetAllIncompleteTimers())
            {
                var remainingTime = TimerValueHelper.CalculateRemainingSeconds(incompleteTimer.CreatedTimeStamp, incompleteTimer.TimerStartedSinceUptimeInMS, incompleteTimer.DurationInSeconds);

                StartTimer(incompleteTimer.TimerID, remainingTime);
            }
        }

        public void StartTimer(TimerValue timerValue)
        {
            _database.CreateTimer(timerValue.TimerID, timerValue.DurationInSeconds);

            var remainingTime = TimerValueHelper.CalculateRemainingSeconds(timerValue);

            StartTimer(timerValue.TimerID, remainingTime);
        }

        public void StartTimer(Guid timerId, int remainingSeconds)
        {
            // Ids already in the list are ignored, so calling StartAllTimers again does not
            // schedule duplicates.
            lock (_runningTimers)
            {
                if (!_runningTimers.Contains(timerId))
                {
                    _runningTimers.Add(timerId);

                    // Fires two seconds early: 30 seconds remaining gives a 28-second interval,
                    // and 1 or a negative value gives 0.
                    if (remainingSeconds >= 2)
                    {
                        remainingSeconds -= 2;
                    }
                    else
                    {
                        remainingSeconds = 0;
                    }

                    var timer = App.Current.Dispatcher.CreateTimer();
                    timer.Interval = TimeSpan.FromSeconds(remainingSeconds);
                    timer.IsRepeating = false;
                    // The completion work runs in a new task, so the tick handler returns at once.
                    timer.Tick += (s, e) => Task.Factory.StartNew(async () => { await CompleteTimerAsync(timerId); });
                    timer.Start();
                }
            }
        }

        public Location TryGetLocationForTimer(Guid timerId)
        {
            return _database.GetTimerLocation(timerId);
        }

        private async Task CompleteTimerAsync(Guid timerId)
        {
            try
            {
                bool timerStillRunning = false;

                // Removing the id here allows only one completion per scheduled timer and lets the
                // same id be started again afterwards.
                lock (_runningTimers)
                {
                    if (_runningTimers.Contains(timerId))
                    {
                        timerStillRunning = true;
                        _runningTimers.Remove(timerId);
                    }
                }

                if (timerStillRunning)
                {
                    Location? location = null;

                    // The permission request and the location lookup run on the main thread. If
                    // permission is not granted, location stays null and nothing is saved.
                    await MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        if (await Permissions.RequestAsync<Permissions.LocationWhenInUse>() == PermissionStatus.Granted)
                        {
                            // Wait up to 10s for a medium accuracy location
                            location = await Geolocation.Default.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(10)));
                        }
                    });

                    if (location is not null)
                    {
                        _database.UpdateTimerLocation(timerId, location);
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
            }
        }
    }
}
