namespace MitaNex.Mobile.Models.API.RequestModel;

/// <summary>
/// Defines the request body updating a form submission already on the server, found by its ID and
/// its reference ID as text, with the form version and revision number. It carries modified,
/// completed and submitted times, each with a time zone, plus repeated sections, field responses
/// and assignment details. Unlike the insert request, it has no creation time and no linked-app
/// fields.
/// </summary>
public class FormSubmissionUpdateRequestModel
{
    public int FormSubmissionId { get; set; }

    public string FormSubmissionReferenceId { get; set; }

    public int FormVersion { get; set; }

    public int RevisionNumber { get; set; }

    public Guid ClientReferenceId { get; set; }

    public DateTimeOffset ClientModifiedTimeStamp { get; set; }

    public string ClientModifiedTimeZone { get; set; }

    public DateTimeOffset? ClientCompletedTimeStamp { get; set; }

    public string ClientCompletedTimeZone { get; set; }

    public DateTimeOffset? ClientSubmittedTimeStamp { get; set; }

    public string ClientSubmittedTimeZone { get; set; }

    public string ClientUploadedTimeZone { get; set; }

    public List<RepeatedSectionInsertUpdateRequestModel> RepeatedSections { get; set; }

    public List<BaseFormResponseInsertUpdateRequestModel> FormResponses { get; set; }

    public int? FileFromSiteDocumentDistributorId { get; set; }

    public int FileFromSiteSubmissionVersion { get; set; }

    public int? AssignedTo { get; set; }

    public string AssignedToName { get; set; }

    public DateTimeOffset? AssignedTimeStamp { get; set; }

    public string AssignedTimeZone { get; set; }

    public bool IsM2M { get; set; }

    public bool IsOneToManySubmission { get; set; }

    public bool? IsDraftAfterSubmission { get; set; }
}
