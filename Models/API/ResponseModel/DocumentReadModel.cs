/*
 * Records that a document was read, with an optional client-side read time and that time's zone
 * name.
 */
namespace MitaNex.Mobile.Models.API.ResponseModel;

public class DocumentReadModel : BaseResponseModel
{
    public Guid DocumentReferenceId { get; set; }

    public DateTime? ClientReadTimeStamp { get; set; }

    public string ClientReadTimeZone { get; set; }
}
