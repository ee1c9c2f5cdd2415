namespace MitaNex.Mobile.Models.API.RequestModel;

/// <summary>
/// Defines the request body reporting when a document was read and in which time zone.
/// </summary>
public class DocumentReadRequestModel
{
    public Guid DocumentReferenceId { get; set; }

    public DateTime ReadTimeStamp { get; set; }

    public string TimeZone { get; set; }
}
