/*
 * Keeps a nullable decimal answer for a form field, records whether it changed, and checks it
 * against optional inclusive min/max bounds. A stored submission string can seed the value. Clone
 * builds a field for a new section instance and parks the source value there as pending until
 * SetValueFromCloneIfExists applies it. DeepClone copies the whole field through the copy
 * constructor.
 */
using MitaNex.Mobile.Interfaces.Fields;
using MitaNex.Mobile.Models.Database;
using MitaNex.Mobile.Models.Database.Base;

namespace MitaNex.Mobile.Models.Domain.Forms;

[Serializable]
public class NumberField : Field, INumericField
{
    /// <summary>
    /// Pending value taken from the source field by Clone, held until SetValueFromCloneIfExists
    /// moves it into Value.
    /// </summary>
    private Decimal? _clonedValue { get; set; }

    private Decimal? _value { get; set; }

    public Decimal? Value
    {
        get
        {
            return this._value;
        }

        set
        {
            var current = value;
            var local1 = this._value;
            var local2 = current;

            // Null and null count as equal, but null and 0 differ because HasValue differs, so
            // null to 0 still marks the field dirty and raises the change event.
            if (!((local1.GetValueOrDefault() == local2.GetValueOrDefault()) & (local1.HasValue == local2.HasValue)))
            {
                this._value = value;
                this.IsDirty = true;
                this.OnPropertyChanged("Value");
            }
        }
    }

    public DataCollectorFieldNumberValidation Validation { get; set; }

    public NumberField
        (DataCollectorField dataCollectorField, DataCollectorFieldValidationBase validation, string dataCollectorSubmissionReferenceID, string sectionInstanceID) :
        base(dataCollectorField, dataCollectorSubmissionReferenceID, sectionInstanceID)
    {
        // The as-cast leaves Validation null for any other validation type, so IsValid then falls
        // back to the base check.
        Validation = validation as DataCollectorFieldNumberValidation;
    }

    public NumberField
        (DataCollectorField dataCollectorField, DataCollectorFieldValidationBase validation, DataCollectorSubmissionField dataCollectorSubmissionField) :
        base(dataCollectorField, dataCollectorSubmissionField)
    {
        Validation = validation as DataCollectorFieldNumberValidation;
        // An empty string leaves the value null; text that isn't a number makes Convert.ToDecimal
        // throw.
        if (!string.IsNullOrEmpty(dataCollectorSubmissionField.SubmissionValue))
            this._value = Convert.ToDecimal(dataCollectorSubmissionField.SubmissionValue);
    }

    public NumberField(NumberField field) : base(field)
    {
        this._value = field._value;
        this._clonedValue = field._clonedValue;
        // Validation is rebuilt property by property, so the copy does not share the source's
        // validation object.
        this.Validation =
            field.Validation != null ?
                new DataCollectorFieldNumberValidation
                {
                    MinValue = field.Validation.MinValue,
                    MaxValue = field.Validation.MaxValue,
                    SetDecimalPlaces = field.Validation.SetDecimalPlaces,
                    UniqueKey = field.Validation.UniqueKey,
                    DataCollectorFieldReferenceID = field.Validation.DataCollectorFieldReferenceID
                } :
                null;
    }

    public override Field Clone(string sectionInstanceID, bool copyValue)
    {
        var field = new NumberField(this.DataCollectorField, Validation, this.DataCollectorSubmissionField.DataCollectorSubmissionLocalReferenceID, sectionInstanceID);
        // The value carries over only when the field definition allows copying and the caller asks
        // for it.
        if (this.DataCollectorField.IsCopyable && copyValue)
            field._clonedValue = this._value;
        return field;
    }

    public override bool SetValueFromCloneIfExists()
    {
        // Returns false without change when a value already exists or nothing is pending;
        // otherwise applies it through the setter and clears it so it applies only once.
        if (this.HasValue || !this._clonedValue.HasValue)
            return false;
        this.Value = this._clonedValue;
        this._clonedValue = new Decimal?();
        return true;
    }

    /// <summary>
    /// The "0.#####" format keeps at most five decimals and drops trailing zeros: 12.500 gives
    /// "12.5".
    /// </summary>
    public override string TextValueForSummary
        => !this.HasValue ? string.Empty : this.Value.Value.ToString("0.#####");
    
    public override string NewSubmissionValue() => this.Value.ToString();

    public override bool HasValue => this.Value.HasValue;

    public override void ClearValue() => this.Value = new Decimal?();

    /// <summary>
    /// A boxed value of any other type, such as an int, makes the cast throw.
    /// </summary>
    public override void SetValue(object value) => this.Value = (Decimal?)value;

    /// <summary>
    /// Bounds are inclusive: with min 1 and max 10, 10 passes and 10.01 fails.
    /// </summary>
    public override bool IsValid => 
        HasValue && Validation != null ?
            (!Validation.MinValue.HasValue || Value.Value >= Validation.MinValue.Value
            ) && (!Validation.MaxValue.HasValue || Value.Value <= Validation.MaxValue.Value) :
            base.IsValid;

    public void ResetFlags() => this.IsDirty = false;

    public override Task<MitaNex.Mobile.Controls.DataCollector.BaseFieldControl> CreateControl(
        MitaNex.Mobile.ViewModels.DataCollectorSubmissionViewModel viewModel,
        bool readOnly,
        Action<string, string> openToolTipPDFAction) =>
        Task.FromResult<MitaNex.Mobile.Controls.DataCollector.BaseFieldControl>(
            new MitaNex.Mobile.Controls.DataCollector.NumberFieldControl(this, viewModel, readOnly, openToolTipPDFAction));

    public override void SetValueFromField(Field field)
    {
        // Only an exact NumberField type is accepted; any other field is ignored.
        if (field.GetType() == typeof (NumberField))
            Value = ((NumberField) field).Value;
    }

    public override Field DeepClone() => (Field) new NumberField(this);
}
