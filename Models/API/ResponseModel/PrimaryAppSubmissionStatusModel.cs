namespace MitaNex.Mobile.Models.API.ResponseModel;

/// <summary>
/// Whether the user has sent a record to one of their primary data collectors since the time asked about (the start of the day).
/// </summary>
public class PrimaryAppSubmissionStatusModel : BaseResponseModel
{
    public int FormId { get; set; }

    public Guid FormReferenceId { get; set; }

    /// <summary>
    /// The local DataCollector has a column with the same name.
    /// </summary>
    public bool HasSubmittedEntryToday { get; set; }
}
