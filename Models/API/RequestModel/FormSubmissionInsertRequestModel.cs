namespace MitaNex.Mobile.Models.API.RequestModel;

/// <summary>
/// Defines the request body creating a form submission on the server. It carries the form and its
/// version, a client reference, and creation and completion times, each with a time zone. It also
/// holds the repeated section instances and the field responses, each a subclass of the base
/// response model. Optional parts record the assignment, the document distributor for
/// file-from-site, and a linked app parent.
/// </summary>
public class FormSubmissionInsertRequestModel
{
    public int FormId { get; set; }

    public int FormVersion { get; set; }

    public Guid ClientReferenceId { get; set; }

    public DateTimeOffset ClientCreatedTimeStamp { get; set; }

    public string ClientCreatedTimeZone { get; set; }

    public DateTimeOffset? ClientCompletedTimeStamp { get; set; }

    public string ClientCompletedTimeZone { get; set; }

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

    public bool IsLinkedAppChild { get; set; }

    public Guid? LinkedAppParentSubmissionStaticReferenceId { get; set; }

    public Guid? FormSubmissionStaticReferenceId { get; set; }
}
