namespace MitaNex.Mobile.Models.API.RequestModel;

/// <summary>
/// Defines the request body uploading a document with its whole file content held in memory. It
/// places the document under a distributor and folder and states its author, version and validity
/// period.
/// </summary>
public class DocumentUploadRequestModel
{
    public Guid ReferenceId { get; set; }

    public int DocumentDistributorId { get; set; }

    public Guid DocumentDistributorReferenceId { get; set; }

    public Guid FolderReferenceId { get; set; }

    public string Name { get; set; }

    public string Author { get; set; }

    public string Version { get; set; }

    public DateTime ValidFrom { get; set; }

    public DateTime ValidTo { get; set; }

    public string FileName { get; set; }

    public string Suffix { get; set; }

    public string MimeType { get; set; }

    public byte[] Content { get; set; }
}
