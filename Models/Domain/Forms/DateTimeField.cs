/*
 * Date-and-time form field built on DateValueField, keeping values to the minute. Summaries use
 * the culture's general short pattern, while TextValue is inherited. Clone and CreateControl
 * follow the same steps as the date field, with the date-time control from the factory.
 */
using MitaNex.Mobile.Controls.DataCollector;
using MitaNex.Mobile.Interfaces;
using MitaNex.Mobile.Models.Database;
using MitaNex.Mobile.Models.Database.Base;
using MitaNex.Mobile.ViewModels;

namespace MitaNex.Mobile.Models.Domain.Forms;

[Serializable]
public class DateTimeField : DateValueField
{
    public DateTimeField(DataCollectorField dataCollectorField, DataCollectorFieldValidationBase validation, string dataCollectorSubmissionReferenceID, string sectionInstanceID)
        : base(dataCollectorField, validation, dataCollectorSubmissionReferenceID, sectionInstanceID)
    {
    }

    public DateTimeField(DataCollectorField dataCollectorField, DataCollectorFieldValidationBase validation, DataCollectorSubmissionField dataCollectorSubmissionField)
        : base(dataCollectorField, validation, dataCollectorSubmissionField)
    {
    }

    public DateTimeField(DateTimeField field)
        : base(field)
    {
    }

    /// <summary>
    /// "g" gives the current culture's short date followed by its short time; an empty field gives
    /// an empty string.
    /// </summary>
    public override string TextValueForSummary => HasValue ? Value.Value.ToString("g") : string.Empty;

    /// <summary>
    /// The new instance receives the value in _clonedValue only for a copyable field with copyValue
    /// set, and keeps an empty Value until SetValueFromCloneIfExists runs.
    /// </summary>
    public override Field Clone(string sectionInstanceID, bool copyValue)
    {
        var field = new DateTimeField(DataCollectorField, Validation, DataCollectorSubmissionField.DataCollectorSubmissionLocalReferenceID, sectionInstanceID);

        if (DataCollectorField.IsCopyable && copyValue)
        {
            field._clonedValue = Value;
        }

        return field;
    }

    /// <summary>
    /// Only another DateTimeField supplies a value; a DateField passed here is ignored, as is any
    /// other type.
    /// </summary>
    public override void SetValueFromField(Field field)
    {
        if (field is DateTimeField dateTimeField)
        {
            Value = dateTimeField.Value;
        }
    }

    public override Task<BaseFieldControl> CreateControl(DataCollectorSubmissionViewModel viewModel, bool readOnly, Action<string, string> openToolTipPDFAction = null)
    {
        // Resolves the factory through DependencyService on every call and wraps the synchronously
        // built control in a completed task.
        return Task.FromResult(DependencyService.Get<IControlFactory>().CreateDateTimeFieldControl(this, viewModel, readOnly, openToolTipPDFAction));
    }

    /// <summary>
    /// Goes through the DateValueField copy constructor, which also copies any pending clone value
    /// and gives the copy its own validation object.
    /// </summary>
    public override Field DeepClone() => new DateTimeField(this);

    /// <summary>Date-times are kept to the minute.</summary>
    protected override DateTime Normalise(DateTime value) => new(value.Year, value.Month, value.Day, value.Hour, value.Minute, 0, value.Kind);
}
