/*
 * Definition of one form: its version, summary fields and per-form options for file-from-site,
 * resubmission, forwarding, scheduling and linked apps. The nullable bools and ints may be absent.
 * The DataCollector database row holds the same settings, but stores the schedule field reference
 * as a string rather than a Guid.
 */
namespace MitaNex.Mobile.Models.API.ResponseModel;

public class FormModel : BaseResponseModel
{
    public int FormId { get; set; }

    public Guid FormReferenceId { get; set; }

    public string Title { get; set; }

    public int Version { get; set; }

    /// <summary>
    /// Because this is a reference type, it can be null as well as empty.
    /// </summary>
    public List<FormSummaryFieldModel> SummaryFields { get; set; }

    /// <summary>
    /// Both file-from-site flags are nullable here, but they are plain bools in the DataCollector
    /// row.
    /// </summary>
    public bool? FileFromSiteEnabled { get; set; }

    public bool? FileFromSiteMandatory { get; set; }

    public string FileFromSiteFolderNames { get; set; }

    public bool HidePhotoLibrarySelection { get; set; }

    public bool PrimaryDataCollector { get; set; }

    public int? GreenCloudTidyUpDays { get; set; }

    public bool SingleVersionSubmission { get; set; }

    public int? ResubmissionActiveDays { get; set; }

    public bool AllowMobileForwarding { get; set; }

    public bool IsOneToMany { get; set; }

    public Guid? ScheduleFieldReferenceId { get; set; }

    public string ScheduleFieldName { get; set; }

    public bool IsLinkedApp { get; set; }

    public int? LinkedAppFormId { get; set; }

    public string LinkedAppResponseFieldValue { get; set; }

    public string LinkedAppLinkedText { get; set; }

    public string LinkedAppSummaryLabelFields { get; set; }

    public bool ForwardRecordOnceMandatoryCompleted { get; set; }

    public bool AutoAdvanceEnabled { get; set; }

    public bool ContinuousGPSEnabled { get; set; }
}
