/*
 * SQLite row for a data collector, keyed by its reference string, with the int ID indexed. It
 * stores the form-level settings that FormModel carries, with the file-from-site flags as plain
 * bools and the schedule field reference as a string. It adds local state: a re-download flag, a
 * hide flag, three header field references and a submitted-today flag.
 */
using SQLite;

namespace MitaNex.Mobile.Models.Database;

public class DataCollector
{
    [PrimaryKey]
    public string DataCollectorReferenceID { get; set; }

    /// <summary>
    /// Indexed because other rows look up a collector by this int; the DataCollectorSubmission
    /// draft constructor copies it into each new submission.
    /// </summary>
    [Indexed]
    public int DataCollectorID { get; set; }

    public string Name { get; set; }

    /// <summary>
    /// Copied into each new submission as DataCollectorVersion; that copy does not change if this
    /// value is later updated.
    /// </summary>
    public int Version { get; set; }

    public bool RequiresNewDownload { get; set; }

    public bool HideFromUser { get; set; }

    public string HeaderPosition1FieldReferenceID { get; set; }

    public string HeaderPosition2FieldReferenceID { get; set; }

    public string HeaderPosition3FieldReferenceID { get; set; }

    public bool FileFromSiteEnabled { get; set; }

    public bool FileFromSiteMandatory { get; set; }

    public bool HidePhotoLibrarySelection { get; set; }

    public bool PrimaryDataCollector { get; set; }

    public int? GreenCloudTidyUpDays { get; set; }

    public bool SingleVersionSubmission { get; set; }

    public int? ResubmissionActiveDays { get; set; }

    public bool AllowMobileForwarding { get; set; }

    public bool IsOneToMany { get; set; }

    public string ScheduleFieldReferenceId { get; set; }

    public string ScheduleFieldName { get; set; }

    public bool IsLinkedApp { get; set; }

    public int? LinkedAppFormId { get; set; }

    public string LinkedAppResponseFieldValue { get; set; }

    public string LinkedAppLinkedText { get; set; }

    public string LinkedAppSummaryLabelFields { get; set; }

    public bool ForwardRecordOnceMandatoryCompleted { get; set; }

    public bool AutoAdvanceEnabled { get; set; }

    public bool HasSubmittedEntryToday { get; set; }

    public bool ContinuousGPSEnabled { get; set; }
}
