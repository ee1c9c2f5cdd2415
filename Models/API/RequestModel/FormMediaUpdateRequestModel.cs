namespace MitaNex.Mobile.Models.API.RequestModel;

/// <summary>
/// Defines the request body changing a stored media item's sort position and comments, identified
/// by submission ID and media reference ID.
/// </summary>
public class FormMediaUpdateRequestModel
{
    public int FormSubmissionId { get; set; }

    public Guid FormMediaReferenceId { get; set; }

    public bool IsOneToManySubmission { get; set; }

    public int? SortOrder { get; set; }

    public string Comments { get; set; }
}
