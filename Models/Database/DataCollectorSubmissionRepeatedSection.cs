/*
 * Row type for a sqlite-net table recording each instance of a repeated section within a
 * submission, keyed by UniqueKey and indexed by submission and section instance ID. The copy
 * constructor is what the Draft subclass builds on.
 */
using SQLite;

namespace MitaNex.Mobile.Models.Database;

public class DataCollectorSubmissionRepeatedSection
{
    public DataCollectorSubmissionRepeatedSection()
    {
    }

    /// <summary>
    /// Copies all eight columns; a column added to this class must be copied here as well or Draft
    /// copies will lose it.
    /// </summary>
    public DataCollectorSubmissionRepeatedSection(DataCollectorSubmissionRepeatedSection source)
    {
        UniqueKey = source.UniqueKey;
        DataCollectorSubmissionLocalReferenceID = source.DataCollectorSubmissionLocalReferenceID;
        DataCollectorSectionReferenceID = source.DataCollectorSectionReferenceID;
        DataCollectorSubmissionSectionInstanceID = source.DataCollectorSubmissionSectionInstanceID;
        OrderIndex = source.OrderIndex;
        IsOrphanedOneToManySection = source.IsOrphanedOneToManySection;
        SectionDataCollectorImageID = source.SectionDataCollectorImageID;
        RepeatIndex = source.RepeatIndex;
    }

    [PrimaryKey]
    public string UniqueKey { get; set; }

    [Indexed]
    public string DataCollectorSubmissionLocalReferenceID { get; set; }

    public string DataCollectorSectionReferenceID { get; set; }

    [Indexed]
    public string DataCollectorSubmissionSectionInstanceID { get; set; }

    public int OrderIndex { get; set; }

    public bool IsOrphanedOneToManySection { get; set; }

    public string SectionDataCollectorImageID { get; set; }

    public int RepeatIndex { get; set; }
}
