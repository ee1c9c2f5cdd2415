/*
 * SQLite row for one field definition, carrying the FieldModel settings with the field type as an
 * int. The field reference is indexed but is not the key, so more than one row can hold the same
 * field reference under different UniqueKeys. The section reference is indexed so a section's
 * fields can be fetched. It adds local state: a header level index and a flag recording whether
 * the tooltip document has been downloaded.
 */
using SQLite;

namespace MitaNex.Mobile.Models.Database;

public class DataCollectorField
{
    [PrimaryKey]
    public string UniqueKey { get; set; }

    [Indexed]
    public string DataCollectorFieldReferenceID { get; set; }

    [Indexed]
    public string DataCollectorSectionReferenceID { get; set; }

    public string Title { get; set; }

    public int FieldType { get; set; }

    public bool IsCopyable { get; set; }

    public bool IsMandatory { get; set; }

    public int SortOrder { get; set; }

    public int? HeaderLevelIndex { get; set; }

    public bool IsHidden { get; set; }

    public string ToolTipText { get; set; }

    public string ToolTipDocumentFileName { get; set; }

    /// <summary>
    /// A local flag, also present on sections and alerts, with no counterpart in FieldModel.
    /// </summary>
    public bool ToolTipDocumentDownloaded { get; set; }

    public int? GlobalDataFieldId { get; set; }

    public int? TimerDurationInSeconds { get; set; }

    public Guid? TimerDurationFromFieldReferenceId { get; set; }

    public int? StringSplitIndex { get; set; }

    public bool CalculationConvertToTime { get; set; }

    public bool IncludeInSectionSummary { get; set; }

    public bool LockOncePopulated { get; set; }

    public string MapType { get; set; }

    public int? GoogleZoomLevel { get; set; }

    public bool DateCalculationExcludeWeekends { get; set; }

    public bool DateCalculationExcludeFirstDay { get; set; }

    public bool IsLinkedApp { get; set; }

    public int? LinkedAppFormId { get; set; }

    public string LinkedAppResponseFieldValue { get; set; }

    public string LinkedAppLinkedText { get; set; }

    public string LinkedAppSummaryLabelFields { get; set; }

    public bool LocationMovePinDisabled { get; set; }
}
