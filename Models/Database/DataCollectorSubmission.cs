/*
 * SQLite row for one submission of a data collector. It holds the submission's identifiers, status
 * ints, a timestamp and time zone name for each stage, assignment details, and one-to-many and
 * linked-app flags. One constructor starts a new draft from a collector, and another copies an
 * existing submission field by field.
 */
using MitaNex.Mobile.Enums;
using SQLite;

namespace MitaNex.Mobile.Models.Database;

public class DataCollectorSubmission
{
    /// <summary>
    /// sqlite-net creates row objects through a parameterless constructor and then sets their
    /// columns, so this one has to exist.
    /// </summary>
    public DataCollectorSubmission()
    {
    }

    /// <summary>
    /// Starts a new draft for the given collector. DataCollectorSubmissionID, SyncStatus and every
    /// other property it does not set keep their defaults.
    /// </summary>
    public DataCollectorSubmission(DataCollector dataCollector)
    {
        // A single GUID string is used for both the local key and the server reference, so the two
        // match when the submission is created.
        string reference = Guid.NewGuid().ToString();

        DataCollectorSubmissionLocalReferenceID = reference;
        DataCollectorSubmissionReferenceID = reference;
        // Copies the collector's int ID and its current version, which later changes to the
        // collector do not alter.
        DataCollectorID = dataCollector.DataCollectorID;
        DataCollectorVersion = dataCollector.Version;
        // Uses the Draft value from MitaNex.Mobile.Enums, assigned to the int Status column.
        Status = DataCollectorSubmissionStatus.Draft;
        // This is local wall-clock time; TimeZoneInfo.Local.Id is stored beside it because
        // DateTime.Now carries no zone name.
        ClientCreatedTimeStamp = DateTime.Now;
        ClientCreatedTimeZone = TimeZoneInfo.Local.Id;
        // A second GUID, independent of the one shared by the two reference strings above.
        FormSubmissionStaticReferenceId = Guid.NewGuid();
    }

    /// <summary>
    /// Copies every persisted property, including the primary key, so the copy stands for the same
    /// row. The strings are immutable and every other property is a value type, so later edits to
    /// either object do not affect the other.
    /// </summary>
    public DataCollectorSubmission(DataCollectorSubmission source)
    {
        DataCollectorSubmissionLocalReferenceID = source.DataCollectorSubmissionLocalReferenceID;
        DataCollectorSubmissionReferenceID = source.DataCollectorSubmissionReferenceID;
        DataCollectorSubmissionID = source.DataCollectorSubmissionID;
        DataCollectorID = source.DataCollectorID;
        DataCollectorVersion = source.DataCollectorVersion;
        Status = source.Status;
        CombinedSubmissionAndMediaStatus = source.CombinedSubmissionAndMediaStatus;
        SyncStatus = source.SyncStatus;
        ClientCreatedTimeStamp = source.ClientCreatedTimeStamp;
        ClientCreatedTimeZone = source.ClientCreatedTimeZone;
        ClientModifiedTimeStamp = source.ClientModifiedTimeStamp;
        ClientModifiedTimeZone = source.ClientModifiedTimeZone;
        ClientCompletedTimeStamp = source.ClientCompletedTimeStamp;
        ClientCompletedTimeZone = source.ClientCompletedTimeZone;
        ClientSubmittedTimeStamp = source.ClientSubmittedTimeStamp;
        ClientSubmittedTimeZone = source.ClientSubmittedTimeZone;
        ClientUploadedTimeStamp = source.ClientUploadedTimeStamp;
        ClientUploadedTimeZone = source.ClientUploadedTimeZone;
        ClientReferenceId = source.ClientReferenceId;
        SelectedFileFromSiteAppID = source.SelectedFileFromSiteAppID;
        SelectedFileFromSiteAppName = source.SelectedFileFromSiteAppName;
        FileFromSiteSubmissionVersion = source.FileFromSiteSubmissionVersion;
        Author = source.Author;
        ModifiedByUserId = source.ModifiedByUserId;
        UploadStatus = source.UploadStatus;
        AssignedTo = source.AssignedTo;
        AssignedToName = source.AssignedToName;
        AssignedToTimeStamp = source.AssignedToTimeStamp;
        AssignedToTimeZone = source.AssignedToTimeZone;
        AssignedToGroupId = source.AssignedToGroupId;
        AssignedToSortOrder = source.AssignedToSortOrder;
        AssignedBy = source.AssignedBy;
        AssignedByName = source.AssignedByName;
        AssignedByTimeStamp = source.AssignedByTimeStamp;
        AssignedByTimeZone = source.AssignedByTimeZone;
        IsM2M = source.IsM2M;
        RevisionNumber = source.RevisionNumber;
        IsServerSideDraftAfterSubmission = source.IsServerSideDraftAfterSubmission;
        HasEditAfterSubmit = source.HasEditAfterSubmit;
        IsOneToManySubmission = source.IsOneToManySubmission;
        IsLinkedAppChild = source.IsLinkedAppChild;
        LinkedAppParentSubmissionStaticReferenceId = source.LinkedAppParentSubmissionStaticReferenceId;
        FormSubmissionStaticReferenceId = source.FormSubmissionStaticReferenceId;
        IsParentAppSubmitted = source.IsParentAppSubmitted;
        IsDeletedInApp = source.IsDeletedInApp;
    }

    /// <summary>
    /// Primary key; the draft constructor generates it on the device.
    /// </summary>
    [PrimaryKey]
    public string DataCollectorSubmissionLocalReferenceID { get; set; }

    /// <summary>
    /// Indexed, and set equal to the local key for new drafts.
    /// </summary>
    [Indexed]
    public string DataCollectorSubmissionReferenceID { get; set; }

    /// <summary>
    /// Indexed int ID; it is 0 for a new draft because the constructor leaves it unset.
    /// </summary>
    [Indexed]
    public int DataCollectorSubmissionID { get; set; }

    [Indexed]
    public int DataCollectorID { get; set; }

    public int DataCollectorVersion { get; set; }

    public int Status { get; set; }

    /// <summary>
    /// Nullable, and left null by the draft constructor.
    /// </summary>
    public int? CombinedSubmissionAndMediaStatus { get; set; }

    public int SyncStatus { get; set; }

    /// <summary>
    /// Each stage has a timestamp paired with a time zone name string. Only the creation timestamp
    /// is non-nullable, and it is the only one the draft constructor sets.
    /// </summary>
    public DateTime ClientCreatedTimeStamp { get; set; }

    public string ClientCreatedTimeZone { get; set; }

    public DateTime? ClientModifiedTimeStamp { get; set; }

    public string ClientModifiedTimeZone { get; set; }

    public DateTime? ClientCompletedTimeStamp { get; set; }

    public string ClientCompletedTimeZone { get; set; }

    public DateTime? ClientSubmittedTimeStamp { get; set; }

    public string ClientSubmittedTimeZone { get; set; }

    public DateTime? ClientUploadedTimeStamp { get; set; }

    public string ClientUploadedTimeZone { get; set; }

    public string ClientReferenceId { get; set; }

    public int? SelectedFileFromSiteAppID { get; set; }

    public string SelectedFileFromSiteAppName { get; set; }

    public int FileFromSiteSubmissionVersion { get; set; }

    public string Author { get; set; }

    public int ModifiedByUserId { get; set; }

    public string UploadStatus { get; set; }

    /// <summary>
    /// AssignedTo and AssignedBy are non-nullable ints, so unset values read as 0, unlike the
    /// nullable group ID and sort order.
    /// </summary>
    public int AssignedTo { get; set; }

    public string AssignedToName { get; set; }

    public DateTime? AssignedToTimeStamp { get; set; }

    public string AssignedToTimeZone { get; set; }

    public Guid? AssignedToGroupId { get; set; }

    public int? AssignedToSortOrder { get; set; }

    public int AssignedBy { get; set; }

    public string AssignedByName { get; set; }

    public DateTime? AssignedByTimeStamp { get; set; }

    public string AssignedByTimeZone { get; set; }

    public bool IsM2M { get; set; }

    public int RevisionNumber { get; set; }

    /// <summary>
    /// Nullable bools, so null is kept distinct from false.
    /// </summary>
    public bool? IsServerSideDraftAfterSubmission { get; set; }

    public bool? HasEditAfterSubmit { get; set; }

    public bool IsOneToManySubmission { get; set; }

    public bool IsLinkedAppChild { get; set; }

    public Guid? LinkedAppParentSubmissionStaticReferenceId { get; set; }

    /// <summary>
    /// Indexed, and a fresh GUID is generated for it on each new draft.
    /// </summary>
    [Indexed]
    public Guid? FormSubmissionStaticReferenceId { get; set; }

    public bool IsParentAppSubmitted { get; set; }

    public bool IsDeletedInApp { get; set; }
}
