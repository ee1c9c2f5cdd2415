/*
 * Maps one repeated-section instance of a submission using plain auto-properties that raise no
 * change notifications. DataCollectorSubmissionLocalReferenceID is the only renamed property: it
 * is read from and written to the JSON key FormSubmissionReferenceId.
 */
using Newtonsoft.Json;

namespace MitaNex.Mobile.Models.API.ResponseModel;

public class FormSubmissionRepeatedSectionModel : BaseResponseModel
{
    [JsonProperty("FormSubmissionReferenceId", Required = Required.Default, NullValueHandling = NullValueHandling.Ignore)]
    public System.Guid DataCollectorSubmissionLocalReferenceID { get; set; }
    public System.Guid SectionReferenceId { get; set; }
    public System.Guid SectionInstanceId { get; set; }
    public int RepeatedSectionIndex { get; set; }
    public bool IsOrphanedOneToManySection { get; set; }
}
