namespace MitaNex.Mobile.Models.API.RequestModel;

/// <summary>
/// Defines the request body uploading one media file for a form field, with its bytes held in
/// memory. It also carries when and where the file was created, plus its sort position and
/// comments.
/// </summary>
public class FormMediaUploadRequestModel
{
    public Guid FormSubmissionReferenceId { get; set; }

    public Guid FieldReferenceId { get; set; }

    public Guid? SectionInstanceId { get; set; }

    public bool IsOneToManySubmission { get; set; }

    public string FileName { get; set; }

    public string Suffix { get; set; }

    public string MimeType { get; set; }

    public byte[] Content { get; set; }

    public DateTime CreatedTimeStamp { get; set; }

    public decimal Latitude { get; set; }

    public decimal Longitude { get; set; }

    public int? SortOrder { get; set; }

    public string Comments { get; set; }
}
