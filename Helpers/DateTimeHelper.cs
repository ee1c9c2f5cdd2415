/*
 * Supplies the app's clock and time-zone conversions. RefreshServerUTCDateTime caches one server
 * UTC reading together with the device uptime at that moment. UTCNowCorrected projects that
 * reading forward by the uptime elapsed since, and uses it only when it differs from the device
 * clock by more than five minutes. NowCorrected, TodayCorrected, NowWithDateCorrected and GetToday
 * build local values on top of this. Zone ids resolve through GetTimeZoneInfo, which falls back to
 * UTC, and other conversion failures are logged and return the input. Also counts weekdays and
 * formats dates for display.
 */
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Interfaces;
using Microsoft.Maui.Controls;
using System;
using System.Threading.Tasks;

namespace MitaNex.Mobile.Helpers;

public static class DateTimeHelper
{
    public static async Task<bool> RefreshServerUTCDateTime()
    {
        try
        {
            // The server is queried only while no reading is cached. The cache is cleared by a
            // failure here or by UTCNowCorrected when uptime has not advanced.
            if (_serverUTCDateTime == null)
            {
                _serverUTCDateTime = await DependencyService.Get<ICloudAPIClient>().GetServerUTCNow();
                if (_serverUTCDateTime != null)
                {
                    _systemUpTimeAtServerUTCDateTime = DependencyService.Get<ISystemUptimeService>()?.GetSystemUptime();
                    // An uptime of zero cannot anchor a projection, so the server reading is
                    // discarded. If the uptime service is missing, the uptime stays null and the
                    // first UTCNowCorrected call clears the cache.
                    if (_systemUpTimeAtServerUTCDateTime == 0)
                    {
                        _serverUTCDateTime = null;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
            _serverUTCDateTime = null;
        }

        return _serverUTCDateTime != null;
    }

    public static string GetCurrentTimeZone()
    {
        return TimeZoneInfo.Local.Id;
    }

    public static DateTime UTCNow()
    {
        return DateTime.UtcNow;
    }

    public static DateTime UTCNowCorrected()
    {
        if (_serverUTCDateTime != null)
        {
            var currentSystemUptime = DependencyService.Get<ISystemUptimeService>()?.GetSystemUptime();
            // This comparison is false when uptime has not advanced past the recorded value or
            // either value is null. In that case both cached fields are cleared so a later refresh
            // fetches again.
            if (currentSystemUptime > _systemUpTimeAtServerUTCDateTime)
            {
                // Uptime is treated as milliseconds. Example: a server reading of 12:00:00 at
                // uptime 1,000,000 projects to 12:01:00 at uptime 1,060,000.
                var correctedDateTime = _serverUTCDateTime.Value.AddMilliseconds(currentSystemUptime!.Value - _systemUpTimeAtServerUTCDateTime!.Value);
                // Within five minutes, the device clock is used instead of the projection.
                if (Math.Abs(DateTime.UtcNow.Subtract(correctedDateTime).TotalMinutes) > 5)
                {
                    return correctedDateTime;
                }
            }
            else
            {
                _serverUTCDateTime = null;
                _systemUpTimeAtServerUTCDateTime = null;
            }
        }

        return UTCNow();
    }

    /// <summary>
    /// Returns DateTime.MinValue for empty or unparsable text. The parse uses the current culture.
    /// </summary>
    public static DateTime GetParsedDateTimeValue(string value)
    {
        if (!string.IsNullOrEmpty(value) && DateTime.TryParse(value, out DateTime parsedDate))
        {
            return parsedDate;
        }

        return DateTime.MinValue;
    }

    /// <summary>
    /// Returns an empty string when the value is empty or cannot be parsed.
    /// </summary>
    public static string GetDateTimeValue(string value, string format)
    {
        var result = string.Empty;
        if (!string.IsNullOrEmpty(value))
        {
            DateTime parsedDate = new DateTime();
            if (DateTime.TryParse(value, out parsedDate))
            {
                return parsedDate.ToString(format);
            }
        }

        return result;
    }

    public static DateTime NowCorrected()
    {
        try
        {
            if (_serverUTCDateTime != null)
            {
                // The cache check happens before the call, but UTCNowCorrected may still return
                // device UTC or clear the cache itself.
                var correctedLocalTime = FromUTCToLocalTime(UTCNowCorrected(), DateTimeHelper.GetCurrentTimeZone());
                return correctedLocalTime!.Value;
            }
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
        }

        return DateTime.Now;
    }

    public static DateTime TodayCorrected()
    {
        try
        {
            if (_serverUTCDateTime != null)
            {
                var correctedLocalTime = FromUTCToLocalTime(UTCNowCorrected(), DateTimeHelper.GetCurrentTimeZone());
                return correctedLocalTime!.Value.Date;
            }
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
        }

        return DateTime.Today;
    }

    public static DateTime NowWithDateCorrected()
    {
        try
        {
            if (_serverUTCDateTime != null)
            {
                var correctedLocalTime = FromUTCToLocalTime(UTCNowCorrected(), DateTimeHelper.GetCurrentTimeZone());
                var onlyDate = correctedLocalTime!.Value.Date;
                // The date comes from the corrected clock, but the hour, minute and second come
                // from the device's local clock.
                return onlyDate.AddHours(DateTime.Now.Hour).AddMinutes(DateTime.Now.Minute).AddSeconds(DateTime.Now.Second);
            }
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
        }

        return DateTime.Now;
    }

    /// <summary>
    /// Based on uncorrected device UTC.
    /// </summary>
    public static DateTime SyncCutoff()
    {
        return UTCNow().AddDays(-30);
    }

    /// <summary>
    /// Compares the instants and returns the later one's DateTime, which drops its offset. Returns
    /// MinValue when both inputs are null.
    /// </summary>
    public static DateTime Latest(DateTimeOffset? first, DateTimeOffset? second)
    {
        if (!first.HasValue && !second.HasValue)
        {
            return DateTime.MinValue;
        }

        if (!first.HasValue)
        {
            return second!.Value.DateTime;
        }

        if (!second.HasValue)
        {
            return first!.Value.DateTime;
        }

        return first.Value >= second.Value ? first.Value.DateTime : second.Value.DateTime;
    }

    /// <summary>
    /// On any conversion exception, the exception is logged and the input is returned unchanged.
    /// </summary>
    public static DateTime ToUTCTime(DateTime originalDateTime, string originalTimeZone)
    {
        try
        {
            var timeZone = GetTimeZoneInfo(originalTimeZone);
            return TimeZoneInfo.ConvertTimeToUtc(originalDateTime, timeZone);
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
        }

        return originalDateTime;
    }

    public static DateTime? FromUTCToLocalTime(DateTime? originalDateTime, string originalTimeZone)
    {
        try
        {
            if (originalDateTime != null)
            {
                var timeZone = GetTimeZoneInfo(originalTimeZone);
                return TimeZoneInfo.ConvertTimeFromUtc(originalDateTime.Value, timeZone);
            }
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
        }

        return originalDateTime;
    }

    /// <summary>
    /// Unlike ToUTCTime, this also returns the input unchanged when the zone id is empty.
    /// </summary>
    public static DateTime? FromLocalTimeToUTC(DateTime? originalDateTime, string originalTimeZone)
    {
        try
        {
            if (originalDateTime != null && !string.IsNullOrEmpty(originalTimeZone))
            {
                var timeZone = GetTimeZoneInfo(originalTimeZone);
                return TimeZoneInfo.ConvertTimeToUtc(originalDateTime.Value, timeZone);
            }
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
        }

        return originalDateTime;
    }

    /// <summary>
    /// Only not-found and invalid zones fall back to UTC. Other exceptions propagate to the
    /// caller's catch.
    /// </summary>
    private static TimeZoneInfo GetTimeZoneInfo(string timeZoneId)
    {
        try
        {
            return TimeZoneInfo.FindSystemTimeZoneById(timeZoneId);
        }
        catch (TimeZoneNotFoundException)
        {
            MitaNex.Mobile.Diagnostics.LocalDiagnostics.LogEvent($"Time zone '{timeZoneId}' not found. Falling back to UTC.");
            return TimeZoneInfo.Utc;
        }
        catch (InvalidTimeZoneException)
        {
            MitaNex.Mobile.Diagnostics.LocalDiagnostics.LogEvent($"Invalid time zone data for '{timeZoneId}'. Falling back to UTC.");
            return TimeZoneInfo.Utc;
        }
    }

    /// <summary>
    /// Builds a value from modifiedDate's date plus the original hour and minute, dropping seconds.
    /// It treats that value as UTC and converts it to the given zone. On failure the original value
    /// is returned.
    /// </summary>
    public static DateTime TimeFieldUTCToLocalTime(DateTime originalDateTime, string originalTimeZone, DateTime modifiedDate)
    {
        try
        {
            var dateTime = modifiedDate.Date.AddHours(originalDateTime.Hour).AddMinutes(originalDateTime.Minute);
            var timeZone = GetTimeZoneInfo(originalTimeZone);
            var convertedTime = TimeZoneInfo.ConvertTimeFromUtc(dateTime, timeZone);
            return convertedTime;
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
        }

        return originalDateTime;
    }

    public static DateTime GetToday(string timeZone)
    {
        // The null-forgiving access holds because FromUTCToLocalTime returns its non-null input
        // when conversion fails.
        return FromUTCToLocalTime(UTCNowCorrected(), timeZone)!.Value;
    }

    /// <summary>
    /// Counts weekdays between two dates, inclusive, in either order. The start is walked forward
    /// to a Monday, counting weekdays on top of an initial 1. The end is walked forward to a
    /// Sunday, counting weekdays to subtract. Full weeks between those anchors add 5 each. Example:
    /// Wednesday to Friday of one week gives 4 from the start walk and 1 from the end walk, no full
    /// weeks, so 4 − 1 = 3.
    /// </summary>
    public static int GetDaysDifferenceWithoutWeekends(DateTime startDate, DateTime endDate)
    {
        if (startDate > endDate)
        {
            (startDate, endDate) = (endDate, startDate);
        }

        var temp = startDate;
        var weekdaysCount = 1;
        while (temp.DayOfWeek != DayOfWeek.Monday)
        {
            if (temp.DayOfWeek != DayOfWeek.Saturday &&
                temp.DayOfWeek != DayOfWeek.Sunday)
            {
                weekdaysCount++;
            }

            temp = temp.AddDays(1);
        }

        var endTemp = endDate;
        var weekendsCount = 0;
        while (endTemp.DayOfWeek != DayOfWeek.Sunday)
        {
            if (endTemp.DayOfWeek != DayOfWeek.Saturday &&
                endTemp.DayOfWeek != DayOfWeek.Sunday)
            {
                weekendsCount++;
            }

            endTemp = endTemp.AddDays(1);
        }

        // Integer division keeps only whole weeks. Max(0) covers the case where the Monday anchor
        // lies past the Sunday anchor.
        var days = Math.Max(0, (int)Math.Ceiling((endTemp.Date - temp.Date).TotalDays + 1)) / 7 * 5 + weekdaysCount - weekendsCount;
        // An end on a weekend leaves one extra day. Example: Monday to Saturday gives 6 before
        // this step and 5 after.
        if (endDate.DayOfWeek == DayOfWeek.Saturday || endDate.DayOfWeek == DayOfWeek.Sunday)
        {
            days--;
        }

        return days;
    }

    /// <summary>
    /// Shared process-wide state that only has meaning as a pair. RefreshServerUTCDateTime writes
    /// both fields and UTCNowCorrected may clear both.
    /// </summary>
    private static DateTime? _serverUTCDateTime = null;
    private static Double? _systemUpTimeAtServerUTCDateTime = null;

    public static string ToLongDate(this DateTime datetime)
    {
        // Uses the current culture's month-day pattern followed by the year, with no time.
        return $"{datetime.ToString(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.MonthDayPattern)} {datetime.Year}";
    }

    public static string ToLongDateTimeWithAMPM(DateTime datetime)
    {
        return $"{datetime.ToString(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.MonthDayPattern)} {datetime.Year} {datetime.ToShortTimeString()}";
    }

    public static string ToLongDateTime(DateTime datetime)
    {
        // The time is always 24-hour, whatever the culture. ToLongDateTimeWithAMPM uses the
        // culture's short time instead.
        return $"{datetime.ToString(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.MonthDayPattern)} {datetime.Year} {datetime.ToString("HH:mm")}";
    }

    public static string ToShortDateTime(this DateTime datetime)
    {
        return $"{datetime.ToString(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern)} {datetime.ToString("HH:mm")}";
    }
}
