/*
 * Stores timer state as XML text, reads it back into TimerValue objects, merges new values into a
 * timer and derives display text from it. An unstarted or missing timer serialises to an empty
 * string, and an empty string deserialises to null. Remaining time is measured from the corrected
 * wall clock, or from system uptime when both uptime readings exist, and the label and short-text
 * methods build on that and on the started and completed fields.
 */
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Interfaces;
using MitaNex.Mobile.Models.Domain.Forms;
using MitaNex.Mobile.Resources.Translations;
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using Microsoft.Maui.Controls;

namespace MitaNex.Mobile.Timers
    {
    public class TimerValueHelper
        {
        public static string SerialiseTimerValue(TimerValue timer)
            {
            // Only started timers are written; a null or unstarted timer gives an empty string,
            // which the other methods here treat as no value.
            if (timer != null && timer.TimerStarted.HasValue)
                {
                StringBuilder stringWriter = new StringBuilder();
                using (TextWriter writer = new StringWriter(stringWriter))
                    {
                    XmlSerializer serializer = new XmlSerializer(typeof(TimerValue));
                    serializer.Serialize(writer, timer);
                    }

                return stringWriter.ToString();
                }
            else
                return string.Empty;
            }

        public static TimerValue DeserialiseTimerValue(string timerText)
            {
            TimerValue timerValue = null;

            if (!string.IsNullOrEmpty(timerText))
                {
                using (TextReader reader = new StringReader(timerText))
                    {
                    XmlSerializer serializer = new XmlSerializer(typeof(TimerValue));
                    timerValue = (TimerValue)serializer.Deserialize(reader);
                    }
                }
            else
                return null;

            return timerValue;
            }

        public static TimerValue UpdateTimerValue(TimerValue toUpdate,
                                                  int? durationInSeconds,
                                                  DateTime? started,
                                                  double? startedTicksSinceUptime,
                                                  DateTime? completed,
                                                  decimal? latitude,
                                                  decimal? longitude)
            {
            // A missing timer is created with a new random TimerID, so each call with null yields
            // a distinct timer.
            if (toUpdate == null)
                toUpdate = new TimerValue() { TimerID = Guid.NewGuid() };

            // Each argument left null keeps the current value, so callers pass only what changed;
            // no field can be cleared to null this way.
            toUpdate.DurationInSeconds = durationInSeconds.HasValue ? durationInSeconds.Value : toUpdate.DurationInSeconds;
            toUpdate.TimerStarted = started.HasValue ? new DateTime?(started.Value) : toUpdate.TimerStarted;
            toUpdate.TimerStartedSinceUptimeInMS = startedTicksSinceUptime.HasValue ? startedTicksSinceUptime : toUpdate.TimerStartedSinceUptimeInMS;
            toUpdate.TimerCompleted = completed.HasValue ? new DateTime?(completed.Value) : toUpdate.TimerCompleted;
            toUpdate.Latitude = latitude.HasValue ? new decimal?(latitude.Value) : toUpdate.Latitude;
            toUpdate.Longitude = longitude.HasValue ? new decimal?(longitude.Value) : toUpdate.Longitude;

            return toUpdate;
            }

        public static int CalculateRemainingSeconds(TimerValue timer)
            {
            // Paused seconds extend the duration: a 300-second timer paused for 20 seconds and
            // started 100 seconds ago has 220 left. An unstarted timer reports its full duration.
            return timer.TimerStarted.HasValue
                ? CalculateRemainingSeconds(timer.TimerStarted.Value, timer.TimerStartedSinceUptimeInMS, timer.DurationInSeconds + timer.SecondsPaused)
                : timer.DurationInSeconds;
            }

        public static int CalculateRemainingSeconds(DateTime timerStarted, double? timerStartedSinceUptime, int durationInSeconds)
            {
            var totalSecSinceStart = Convert.ToInt32((DateTimeHelper.NowCorrected() - timerStarted).TotalSeconds);
            if (timerStartedSinceUptime.HasValue)
                {
                var nowUptime = DependencyService.Get<ISystemUptimeService>()?.GetSystemUptime();
                // The uptime difference replaces the clock figure only when current uptime is
                // later than the stored value; for example, stored 50000 ms and now 170000 ms
                // gives 120 elapsed seconds.
                if (nowUptime.HasValue && nowUptime > timerStartedSinceUptime)
                    {
                    totalSecSinceStart = Convert.ToInt32((nowUptime - timerStartedSinceUptime) / 1000);
                    }
                }
            // Overrun is clamped to zero, which the label method reads as finished.
            return Math.Max(0, durationInSeconds - totalSecSinceStart);
            }

        public static string GenerateRemainingSecondsLabelText(TimerValue timer)
            {
            if (timer != null)
                {
                var remainingSeconds = CalculateRemainingSeconds(timer);

                // Zero on an unstarted timer means a zero duration, so it still shows as a time
                // rather than finished.
                if (remainingSeconds == 0 && timer.TimerStarted.HasValue)
                    {
                    return AppResources.Finished;
                    }

                var time = TimeSpan.FromSeconds(remainingSeconds);
                // Days are folded into hours so the hour field can exceed 24: 90061 seconds
                // becomes 25:01:01.
                return $"{(time.Days * 24 + time.Hours):D2}:{time.Minutes:D2}:{time.Seconds:D2}";
                }
            else
                return string.Empty;
            }

        public static string GenerateShortDisplayText(string timerValue)
            {
            if (!string.IsNullOrEmpty(timerValue))
                {
                var currentValue = TimerValueHelper.DeserialiseTimerValue(timerValue);

                // Only the start and completion times decide the text; a completed time with no
                // start time still counts as not started.
                if (currentValue.TimerStarted.HasValue && !currentValue.TimerCompleted.HasValue)
                    {
                    return AppResources.Started;
                    }
                else if (currentValue.TimerStarted.HasValue && currentValue.TimerCompleted.HasValue)
                    {
                    return AppResources.Finished;
                    }
                else
                    {
                    return AppResources.NotStarted;
                    }
                }
            else
                return string.Empty;
            }
        }
    }
