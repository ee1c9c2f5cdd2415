/*
 * sqlite-net row for a timer keyed by Guid, holding creation time, start point as uptime
 * milliseconds, duration in seconds and a completion flag. The optional coordinates are doubles
 * here, unlike the decimals of media rows, with their own capture time.
 */
using SQLite;

namespace MitaNex.Mobile.Models.Database.Timer;

public class TimerLocation
{
    [PrimaryKey]
    public Guid TimerID { get; set; }

    public DateTime CreatedTimeStamp { get; set; }

    public double? TimerStartedSinceUptimeInMS { get; set; }

    public int DurationInSeconds { get; set; }

    public bool IsComplete { get; set; }

    public double? Latitude { get; set; }

    public double? Longitude { get; set; }

    public DateTime? LocationCapturedDateTime { get; set; }
}
