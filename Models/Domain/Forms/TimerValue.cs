/*
 * Holds the state of one timer field's value: its length, start and finish times, seconds spent
 * paused and an optional position. The copy constructor copies all eight properties one by one, so
 * a new property has to be added there as well.
 */
namespace MitaNex.Mobile.Models.Domain.Forms;

public class TimerValue
{
    public TimerValue()
    {
    }

    public TimerValue(TimerValue source)
    {
        TimerID = source.TimerID;
        DurationInSeconds = source.DurationInSeconds;
        TimerStarted = source.TimerStarted;
        TimerStartedSinceUptimeInMS = source.TimerStartedSinceUptimeInMS;
        TimerCompleted = source.TimerCompleted;
        SecondsPaused = source.SecondsPaused;
        Latitude = source.Latitude;
        Longitude = source.Longitude;
    }

    public Guid TimerID { get; set; }

    public int DurationInSeconds { get; set; }

    public DateTime? TimerStarted { get; set; }

    public double? TimerStartedSinceUptimeInMS { get; set; }

    public DateTime? TimerCompleted { get; set; }

    public int SecondsPaused { get; set; }

    public decimal? Latitude { get; set; }

    public decimal? Longitude { get; set; }
}
