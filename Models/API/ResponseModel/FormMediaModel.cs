/*
 * One media item attached to a form response. It is linked both by the local submission reference
 * and by the form response reference, and it carries optional times, a sort position and comments.
 */
namespace MitaNex.Mobile.Models.API.ResponseModel;

public class FormMediaModel : BaseResponseModel
{
    public Guid FormMediaReferenceId { get; set; }

    public Guid DataCollectorSubmissionLocalReferenceID { get; set; }

    public Guid FormResponseReferenceId { get; set; }

    public string Suffix { get; set; }

    public string Url { get; set; }

    public DateTime? ClientCreatedTimeStamp { get; set; }

    public DateTime? UploadedTimeStamp { get; set; }

    /// <summary>
    /// Latitude and longitude are both nullable decimals, so a media item may have no location.
    /// </summary>
    public decimal? Latitude { get; set; }

    public decimal? Longitude { get; set; }

    public int? SortOrder { get; set; }

    public string Comments { get; set; }
}
