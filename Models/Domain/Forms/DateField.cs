/*
 * Date-only form field built on DateValueField. Its Normalise trims every stored value to
 * midnight, its text forms use long and short date patterns, Clone prepares an empty copy for
 * another section instance, and CreateControl asks the registered control factory for a date
 * control.
 */
using MitaNex.Mobile.Controls.DataCollector;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Interfaces;
using MitaNex.Mobile.Models.Database;
using MitaNex.Mobile.Models.Database.Base;
using MitaNex.Mobile.ViewModels;

namespace MitaNex.Mobile.Models.Domain.Forms;

[Serializable]
public class DateField : DateValueField
{
    public DateField(DataCollectorField dataCollectorField, DataCollectorFieldValidationBase validation, string dataCollectorSubmissionReferenceID, string sectionInstanceID)
        : base(dataCollectorField, validation, dataCollectorSubmissionReferenceID, sectionInstanceID)
    {
    }

    public DateField(DataCollectorField dataCollectorField, DataCollectorFieldValidationBase validation, DataCollectorSubmissionField dataCollectorSubmissionField)
        : base(dataCollectorField, validation, dataCollectorSubmissionField)
    {
    }

    public DateField(DateField field)
        : base(field)
    {
    }

    public override string TextValue => HasValue ? Value.Value.ToLongDate() : string.Empty;

    /// <summary>
    /// "d" formats with the current culture's short date pattern; an empty field gives an empty
    /// string.
    /// </summary>
    public override string TextValueForSummary => HasValue ? Value.Value.ToString("d") : string.Empty;

    /// <summary>
    /// Builds a fresh field for another section instance under the same submission; the value is
    /// carried only for a copyable field with copyValue set, and then into _clonedValue rather than
    /// Value, so the copy stays empty and clean until SetValueFromCloneIfExists applies it.
    /// </summary>
    public override Field Clone(string sectionInstanceID, bool copyValue)
    {
        var field = new DateField(DataCollectorField, Validation, DataCollectorSubmissionField.DataCollectorSubmissionLocalReferenceID, sectionInstanceID);

        if (DataCollectorField.IsCopyable && copyValue)
        {
            field._clonedValue = Value;
        }

        return field;
    }

    /// <summary>
    /// A field of any other type is ignored without error, leaving this value as it was.
    /// </summary>
    public override void SetValueFromField(Field field)
    {
        if (field is DateField dateField)
        {
            Value = dateField.Value;
        }
    }

    public override Task<BaseFieldControl> CreateControl(DataCollectorSubmissionViewModel viewModel, bool readOnly, Action<string, string> openToolTipPDFAction = null)
    {
        // The control is built synchronously, with the factory resolved through DependencyService
        // on each call, and returned as a completed task.
        return Task.FromResult(DependencyService.Get<IControlFactory>().CreateDateFieldControl(this, viewModel, readOnly, openToolTipPDFAction));
    }

    public override Field DeepClone() => new DateField(this);

    /// <summary>
    /// Drops the time of day while keeping Kind, e.g. 14:35 on some day becomes 00:00 on that same
    /// day.
    /// </summary>
    protected override DateTime Normalise(DateTime value) => value.Date;
}
