/*
 * Definition of one form field: the section it belongs to, how it is shown, and the settings and
 * rules that apply to it. Optional settings are nullable, so null means no value was given. The
 * control type is a string here, while the DataCollectorField database row stores the field type
 * as an int.
 */
namespace MitaNex.Mobile.Models.API.ResponseModel;

public class FieldModel : BaseResponseModel
{
    public Guid FieldReferenceId { get; set; }

    public Guid SectionReferenceId { get; set; }

    public string Title { get; set; }

    public string DataCollectorControlType { get; set; }

    public bool Mandatory { get; set; }

    public bool IsCopyable { get; set; }

    public int SortOrder { get; set; }

    public bool IsHidden { get; set; }

    public string ToolTipText { get; set; }

    public string ToolTipDocumentFileName { get; set; }

    public int? GlobalDataFieldId { get; set; }

    public int? TimerDurationInSeconds { get; set; }

    /// <summary>
    /// The timer can take its duration from another field's reference as well as from a fixed
    /// number of seconds.
    /// </summary>
    public Guid? TimerDurationFromFieldReferenceId { get; set; }

    public int? StringSplitIndex { get; set; }

    public bool CalculationConvertToTime { get; set; }

    public bool IncludeInSectionSummary { get; set; }

    public bool LockOncePopulated { get; set; }

    public string MapType { get; set; }

    public int? GoogleZoomLevel { get; set; }

    public bool DateCalculationExcludeWeekends { get; set; }

    public bool DateCalculationExcludeFirstDay { get; set; }

    /// <summary>
    /// These linked-app properties repeat the same set found on FormModel and SectionModel.
    /// </summary>
    public bool IsLinkedApp { get; set; }

    public int? LinkedAppFormId { get; set; }

    public string LinkedAppResponseFieldValue { get; set; }

    public string LinkedAppLinkedText { get; set; }

    public string LinkedAppSummaryLabelFields { get; set; }

    public bool LocationMovePinDisabled { get; set; }
}
