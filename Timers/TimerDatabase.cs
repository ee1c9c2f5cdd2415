/*
 * Stores one row per timer in a local SQLite database, so that a timer's start data, duration,
 * completion flag and captured location survive app restarts. The constructor opens the connection
 * and deletes old rows. CreateTimer writes a row, UpdateTimerLocation marks it complete with
 * coordinates, GetTimerLocation reads those coordinates back and GetAllIncompleteTimers lists rows
 * still waiting. Every database call runs under one shared lock and inside a try block that logs
 * and swallows exceptions, so callers get null, an empty list or no effect instead of an error.
 */
namespace MitaNex.Mobile.Timers
{
    using MitaNex.Mobile.Diagnostics;
    using MitaNex.Mobile.Helpers;
    using MitaNex.Mobile.Interfaces;
    using MitaNex.Mobile.Models.Database.Timer;
    using SQLite;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class TimerDatabase
    {
        /// <summary>
        /// Stays null when the storage service gives no path; each method's use of it then throws
        /// inside its try block and the exception is only logged.
        /// </summary>
        private readonly SQLiteConnection database;
        /// <summary>
        /// Serialises each read-modify-write, so the find-then-update in UpdateTimerLocation cannot
        /// interleave with another call on this instance.
        /// </summary>
        private readonly object timerDatabaseLockObject = new object();

        public TimerDatabase()
        {
            var databasePath = DependencyService.Get<IStorageService>()?.GetDatabasePath("timer");

            if (!string.IsNullOrEmpty(databasePath))
            {
                // Creates the file if it is absent; FullMutex serialises access to this one
                // connection across threads.
                database = new SQLiteConnection(databasePath, SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex | SQLiteOpenFlags.ReadWrite);
                database.CreateTable<TimerLocation>();

                // Cleanup any records older than 3 months.  This is basically a catch all for anything that hasn't completed successfully to avoid bloat.
                this.CleanUpOldRecords();
            }
        }

        public void CleanUpOldRecords()
        {
            try
            {
                lock (timerDatabaseLockObject)
                {
                    // The cutoff is midnight today minus 90 days, so a row created 91 days ago is
                    // deleted and one created 89 days ago is kept, whether it is complete or not.
                    DateTime cuffOff = DateTime.Today.AddDays(-90); // 3 months

                    var records = database.Table<TimerLocation>().Where(t => t.CreatedTimeStamp < cuffOff).ToList();

                    foreach (var record in records)
                    {
                        database.Delete(record);
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
            }
        }

        public void CreateTimer(Guid timerId, int durationInSeconds)
        {
            try
            {
                // InsertOrReplace overwrites a row with the same TimerID, which resets IsComplete
                // to false and clears any stored location. The uptime is null when no uptime
                // service is registered.
                var newTimerLocation = new TimerLocation { TimerID = timerId, CreatedTimeStamp = DateTimeHelper.NowCorrected(), TimerStartedSinceUptimeInMS = DependencyService.Get<ISystemUptimeService>()?.GetSystemUptime(), DurationInSeconds = Convert.ToInt32(durationInSeconds), IsComplete = false };

                lock (timerDatabaseLockObject)
                {
                    database.InsertOrReplace(newTimerLocation);
                }
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
            }
        }

        public void UpdateTimerLocation(Guid timerId, Microsoft.Maui.Devices.Sensors.Location location)
        {
            try
            {
                lock (timerDatabaseLockObject)
                {
                    var existingRecord = database.Find<TimerLocation>(timerId);

                    // Only the first location is kept; once a row is complete, later calls leave
                    // it unchanged.
                    if (!existingRecord.IsComplete)
                    {
                        existingRecord.IsComplete = true;
                        existingRecord.Latitude = location.Latitude;
                        existingRecord.Longitude = location.Longitude;
                        existingRecord.LocationCapturedDateTime = location.Timestamp.LocalDateTime;

                        database.Update(existingRecord);
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
            }
        }

        public Microsoft.Maui.Devices.Sensors.Location GetTimerLocation(Guid timerId)
        {
            try
            {
                lock (timerDatabaseLockObject)
                {
                    var existingRecord = database.Find<TimerLocation>(timerId);

                    // Returns null when the row is missing or no coordinates were captured. The ??
                    // 0 fallbacks below are never taken because both values were just checked.
                    if (existingRecord is not null && existingRecord.Latitude.HasValue && existingRecord.Longitude.HasValue)
                    {
                        return new Microsoft.Maui.Devices.Sensors.Location
                        {
                            Latitude = existingRecord.Latitude??0,
                            Longitude = existingRecord.Longitude??0,
                            Timestamp = existingRecord.LocationCapturedDateTime ?? DateTime.MinValue
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
            }

            return null;
        }

        public IList<TimerLocation> GetAllIncompleteTimers()
        {
            try
            {
                lock (timerDatabaseLockObject)
                {
                    return database.Table<TimerLocation>().Where(t => t.IsComplete == false).ToList();
                }
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
            }

            // Reached only after an exception, so callers can iterate the result without a null
            // check.
            return new List<TimerLocation>();
        }
    }
}
