/*
 * Observable list row summarising one submission: its identity, app and version, sync state,
 * author and dates, assignment details, schedule, up to three header fields with their contents
 * and types, and a repeating section summary. Only MediaSyncProgress raises change notifications;
 * the rest are plain properties set when the row is built. Equality compares identity together
 * with status, dates, assignee and displayed contents, while the hash stays on Reference and ID.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using MitaNex.Mobile.Enums;

namespace MitaNex.Mobile.Models.Domain;

public class DataCollectorSubmissionItem : ObservableObject, IEquatable<DataCollectorSubmissionItem>
{
    /// <summary>
    /// Backing field for MediaSyncProgress, the one property here that notifies bindings as it
    /// changes.
    /// </summary>
    private double _mediaSyncProgress;

    public int ID { get; set; }

    public int DataCollectorSubmissionId { get; set; }

    public string Reference { get; set; }

    public int AppId { get; set; }

    public string AppTitle { get; set; }

    public string AppVersionNumber { get; set; }

    public int RevisionNumber { get; set; }

    public bool IsCreatedFromInbox { get; set; }

    public bool IsCopyable { get; set; }

    public bool IsOneToManySubmission { get; set; }

    public SynchronisationStatus SyncStatus { get; set; }

    public string Author { get; set; }

    public DateTime CreatedDateTime { get; set; }

    public DateTime? ModifiedDateTime { get; set; }

    public DateTime? UploadedDateTime { get; set; }

    public string AssignedByName { get; set; }

    public DateTime? AssignedByDateTime { get; set; }

    public string AssignedToName { get; set; }

    public DateTime? AssignedToDateTime { get; set; }

    public Guid? AssignedToGroupId { get; set; }

    public int? AssignedToSortOrder { get; set; }

    public string ScheduleFieldName { get; set; }

    public DateTime? ScheduleDate { get; set; }

    /// <summary>
    /// Null without a schedule date; otherwise the field name, a colon and a space, then the date
    /// in the current culture's long date pattern.
    /// </summary>
    public string ScheduleLabelText => ScheduleDate.HasValue ? $"{ScheduleFieldName}: {ScheduleDate.Value:D}" : null;

    public string HeaderLevel1FieldName { get; set; }

    public string HeaderLevel2FieldName { get; set; }

    public string HeaderLevel3FieldName { get; set; }

    public string HeaderLevel1Contents { get; set; }

    public string HeaderLevel2Contents { get; set; }

    public string HeaderLevel3Contents { get; set; }

    public DataCollectorControlType HeaderLevel1Type { get; set; }

    public DataCollectorControlType HeaderLevel2Type { get; set; }

    public DataCollectorControlType HeaderLevel3Type { get; set; }

    public string RepeatingSectionSummaryContents { get; set; }

    public double MediaSyncProgress
    {
        get => _mediaSyncProgress;
        set => SetProperty(ref _mediaSyncProgress, value);
    }

    public object GetPropertyDynamic(string propertyName)
    {
        // Finds a public property by exact name through reflection; an unknown name or a null
        // value gives null, and value types come back boxed.
        return GetType().GetProperty(propertyName)?.GetValue(this);
    }

    public bool Equals(DataCollectorSubmissionItem other)
    {
        // AppTitle, Author, CreatedDateTime, header field names and types and MediaSyncProgress
        // are not compared, so rows differing only there count as equal.
        return other is not null
            && Reference == other.Reference
            && ID == other.ID
            && SyncStatus == other.SyncStatus
            && ModifiedDateTime == other.ModifiedDateTime
            && UploadedDateTime == other.UploadedDateTime
            && ScheduleDate == other.ScheduleDate
            && AssignedToName == other.AssignedToName
            && HeaderLevel1Contents == other.HeaderLevel1Contents
            && HeaderLevel2Contents == other.HeaderLevel2Contents
            && HeaderLevel3Contents == other.HeaderLevel3Contents
            && RepeatingSectionSummaryContents == other.RepeatingSectionSummaryContents;
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as DataCollectorSubmissionItem);
    }

    public override int GetHashCode()
    {
        // Reference and ID are both compared by Equals, so equal rows always hash alike.
        return HashCode.Combine(Reference, ID);
    }
}
