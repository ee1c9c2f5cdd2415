/*
 * SQLite row for one answer in a submission. It is keyed by UniqueKey and indexed by its own
 * reference, its submission's local reference and the field definition reference. It has a plain
 * copy constructor and a cloning constructor; the clone gets a new identity under another
 * submission and, optionally, another section instance.
 */
using SQLite;

namespace MitaNex.Mobile.Models.Database;

public class DataCollectorSubmissionField
{
    /// <summary>
    /// sqlite-net needs this parameterless constructor to create row objects.
    /// </summary>
    public DataCollectorSubmissionField()
    {
    }

    /// <summary>
    /// Copies all thirteen properties, including UniqueKey, so the copy stands for the same row.
    /// </summary>
    public DataCollectorSubmissionField(DataCollectorSubmissionField source)
    {
        UniqueKey = source.UniqueKey;
        DataCollectorSubmissionFieldReferenceID = source.DataCollectorSubmissionFieldReferenceID;
        DataCollectorSubmissionLocalReferenceID = source.DataCollectorSubmissionLocalReferenceID;
        DataCollectorSubmissionReferenceID = source.DataCollectorSubmissionReferenceID;
        DataCollectorFieldReferenceID = source.DataCollectorFieldReferenceID;
        SectionInstanceID = source.SectionInstanceID;
        SubmissionValue = source.SubmissionValue;
        ClientUpdatedTimeStamp = source.ClientUpdatedTimeStamp;
        ClientUpdatedTimeZone = source.ClientUpdatedTimeZone;
        PopulatedForLock = source.PopulatedForLock;
        LinkedAppSubmissionStaticReferences = source.LinkedAppSubmissionStaticReferences;
        IsOneToManySectionResponse = source.IsOneToManySectionResponse;
        SyncStatus = source.SyncStatus;
    }

    /// <summary>
    /// Clones the answer into the given submission and keeps the source's section instance.
    /// </summary>
    public DataCollectorSubmissionField(DataCollectorSubmissionField source, string dataCollectorSubmissionLocalReferenceID)
        : this(source, dataCollectorSubmissionLocalReferenceID, source.SectionInstanceID)
    {
    }

    /// <summary>
    /// Builds a new answer from the source's field reference, value, update time and one-to-many
    /// flag, under a freshly generated reference. DataCollectorSubmissionReferenceID,
    /// PopulatedForLock, LinkedAppSubmissionStaticReferences and SyncStatus are not copied and keep
    /// their defaults.
    /// </summary>
    public DataCollectorSubmissionField(DataCollectorSubmissionField source, string dataCollectorSubmissionLocalReferenceID, string sectionInstanceID)
    {
        // Must run before the key is built, because the key embeds this new reference.
        DataCollectorSubmissionFieldReferenceID = Guid.NewGuid().ToString();
        DataCollectorSubmissionLocalReferenceID = dataCollectorSubmissionLocalReferenceID;
        // For a local reference S and a generated reference G, the key becomes "S_G". The new GUID
        // gives each clone a key distinct from its source's key.
        UniqueKey = $"{dataCollectorSubmissionLocalReferenceID}_{DataCollectorSubmissionFieldReferenceID}";
        DataCollectorFieldReferenceID = source.DataCollectorFieldReferenceID;
        // This may differ from the source's section instance, which places the copied answer in
        // another section instance.
        SectionInstanceID = sectionInstanceID;
        SubmissionValue = source.SubmissionValue;
        ClientUpdatedTimeStamp = source.ClientUpdatedTimeStamp;
        ClientUpdatedTimeZone = source.ClientUpdatedTimeZone;
        IsOneToManySectionResponse = source.IsOneToManySectionResponse;
    }

    [PrimaryKey]
    public string UniqueKey { get; set; }

    [Indexed]
    public string DataCollectorSubmissionFieldReferenceID { get; set; }

    [Indexed]
    public string DataCollectorSubmissionLocalReferenceID { get; set; }

    public string DataCollectorSubmissionReferenceID { get; set; }

    /// <summary>
    /// Indexed so every answer to a given field definition can be found.
    /// </summary>
    [Indexed]
    public string DataCollectorFieldReferenceID { get; set; }

    public string SectionInstanceID { get; set; }

    public string SubmissionValue { get; set; }

    public DateTime ClientUpdatedTimeStamp { get; set; }

    public string ClientUpdatedTimeZone { get; set; }

    public bool PopulatedForLock { get; set; }

    public string LinkedAppSubmissionStaticReferences { get; set; }

    public bool IsOneToManySectionResponse { get; set; }

    public int SyncStatus { get; set; }
}
