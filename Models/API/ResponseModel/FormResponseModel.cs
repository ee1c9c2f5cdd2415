/*
 * One field's answer within a submission: the raw value as a string, an optional section instance,
 * and the last update time with its zone name.
 */
namespace MitaNex.Mobile.Models.API.ResponseModel;

public class FormResponseModel : BaseResponseModel
{
    public Guid FormResponseReferenceId { get; set; }

    public Guid DataCollectorSubmissionLocalReferenceID { get; set; }

    public Guid FieldReferenceId { get; set; }

    public Guid? SectionInstanceId { get; set; }

    public string FieldValueRaw { get; set; }

    public DateTime LastUpdatedTimeStamp { get; set; }

    public string TimeZone { get; set; }

    public string LinkedAppSubmissionStaticReferences { get; set; }
}
