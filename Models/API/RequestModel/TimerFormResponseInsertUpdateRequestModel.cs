namespace MitaNex.Mobile.Models.API.RequestModel;

/// <summary>
/// Defines a timer field response: its start time, a nullable completion time, the duration in
/// whole seconds, and nullable coordinates.
/// </summary>
public class TimerFormResponseInsertUpdateRequestModel : BaseFormResponseInsertUpdateRequestModel
{
    public DateTime TimerStarted { get; set; }

    public DateTime? TimerCompleted { get; set; }

    public int DurationInSeconds { get; set; }

    public decimal? Latitude { get; set; }

    public decimal? Longitude { get; set; }
}
