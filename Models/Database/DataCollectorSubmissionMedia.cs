/*
 * Row type for a sqlite-net table of media attached to a submission field. One constructor copies
 * every stored column of another row, and the Draft subclass builds its own row through it. A
 * second constructor derives a new local-only image record from an existing one: it builds the key
 * and file name from the submission and media reference IDs and keeps only the capture details of
 * the source.
 */
using MitaNex.Mobile.Enums;
using SQLite;

namespace MitaNex.Mobile.Models.Database;

public class DataCollectorSubmissionMedia
{
    public DataCollectorSubmissionMedia()
    {
    }

    /// <summary>
    /// Copies all sixteen column properties one by one, so a column added to this class needs a
    /// line here too or copies will drop it.
    /// </summary>
    public DataCollectorSubmissionMedia(DataCollectorSubmissionMedia source)
    {
        UniqueKey = source.UniqueKey;
        DataCollectorSubmissionLocalReferenceID = source.DataCollectorSubmissionLocalReferenceID;
        DataCollectorSubmissionFieldReferenceID = source.DataCollectorSubmissionFieldReferenceID;
        FormMediaReferenceId = source.FormMediaReferenceId;
        FileName = source.FileName;
        Suffix = source.Suffix;
        Url = source.Url;
        CreatedTimeStamp = source.CreatedTimeStamp;
        UploadedTimeStamp = source.UploadedTimeStamp;
        Latitude = source.Latitude;
        Longitude = source.Longitude;
        SortOrder = source.SortOrder;
        Comments = source.Comments;
        SyncStatus = source.SyncStatus;
        MetadataUpdateSyncStatus = source.MetadataUpdateSyncStatus;
        IsDeleted = source.IsDeleted;
    }

    public DataCollectorSubmissionMedia(DataCollectorSubmissionMedia source, string dataCollectorSubmissionLocalReferenceID, string dataCollectorSubmissionFieldReferenceID, string mediaReferenceID)
    {
        // The key joins the submission and media IDs with an underscore, e.g. "S1" and "M7" give
        // "S1_M7", so one media ID yields one row per submission.
        UniqueKey = $"{dataCollectorSubmissionLocalReferenceID}_{mediaReferenceID}";
        DataCollectorSubmissionLocalReferenceID = dataCollectorSubmissionLocalReferenceID;
        DataCollectorSubmissionFieldReferenceID = dataCollectorSubmissionFieldReferenceID;
        FormMediaReferenceId = mediaReferenceID;
        // File name and suffix are fixed to png whatever the source held, and Url is set to "#"
        // rather than taken from the source.
        FileName = $"{mediaReferenceID}.png";
        Suffix = "png";
        Url = "#";
        // UploadedTimeStamp and IsDeleted are not taken from the source, so they keep their
        // defaults of null and false.
        CreatedTimeStamp = source.CreatedTimeStamp;
        Latitude = source.Latitude;
        Longitude = source.Longitude;
        SortOrder = source.SortOrder;
        Comments = source.Comments;
        // The file starts as LocalOnly while its metadata is marked Completed; both enum values
        // are stored as int columns.
        SyncStatus = (int)DataCollectorSubmissionMediaSynchronisationStatus.LocalOnly;
        MetadataUpdateSyncStatus = (int)DataCollectorSubmissionMediaSynchronisationStatus.Completed;
    }

    /// <summary>
    /// Primary key of the sqlite-net table, so no two rows may share a UniqueKey.
    /// </summary>
    [PrimaryKey]
    public string UniqueKey { get; set; }

    /// <summary>
    /// Indexed, as is the field reference below, for lookups by submission and by field.
    /// </summary>
    [Indexed]
    public string DataCollectorSubmissionLocalReferenceID { get; set; }

    [Indexed]
    public string DataCollectorSubmissionFieldReferenceID { get; set; }

    public string FormMediaReferenceId { get; set; }

    public string FileName { get; set; }

    public string Suffix { get; set; }

    public string Url { get; set; }

    public DateTime? CreatedTimeStamp { get; set; }

    public DateTime? UploadedTimeStamp { get; set; }

    public decimal? Latitude { get; set; }

    public decimal? Longitude { get; set; }

    public int? SortOrder { get; set; }

    public string Comments { get; set; }

    public int SyncStatus { get; set; }

    public int MetadataUpdateSyncStatus { get; set; }

    public bool IsDeleted { get; set; }
}
