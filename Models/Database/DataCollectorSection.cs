/*
 * SQLite row for one section. It is indexed both by its own reference and by its data collector's
 * reference, so a collector's sections can be listed. It holds the SectionModel settings plus a
 * page reference and a download flag for the tooltip document.
 */
using SQLite;

namespace MitaNex.Mobile.Models.Database;

public class DataCollectorSection
{
    [PrimaryKey]
    public string UniqueKey { get; set; }

    [Indexed]
    public string DataCollectorSectionReferenceID { get; set; }

    public string DataCollectorPageReferenceID { get; set; }

    [Indexed]
    public string DataCollectorReferenceID { get; set; }

    /// <summary>
    /// A plain int, unlike the nullable SortOrder in SectionModel.
    /// </summary>
    public int SortOrder { get; set; }

    public string Title { get; set; }

    public bool CollapseOnMobile { get; set; }

    public string ToolTipText { get; set; }

    public string ToolTipDocumentFileName { get; set; }

    public bool ToolTipDocumentDownloaded { get; set; }

    public int RepeatingSections { get; set; }

    public string RepeatSectionWhenOptionSelected { get; set; }

    public bool LockFieldsOncePopulated { get; set; }

    public bool IsLinkedApp { get; set; }

    public int? LinkedAppFormId { get; set; }

    public string LinkedAppResponseFieldValue { get; set; }

    public string LinkedAppLinkedText { get; set; }

    public string LinkedAppSummaryLabelFields { get; set; }
}
