/*
 * Shared storage, parsing, validation and cloning for date-based form fields. Values entering by
 * parsing the stored submission string, by the setter or from a pending clone pass through the
 * subclass's Normalise, and leave through NewSubmissionValue as a sortable invariant string.
 * IsDirty tracks user changes, which only the setter raises, and ResetFlags clears it. Validity
 * checks the date against a window of day offsets around the stored field's last client update
 * time.
 */
using MitaNex.Mobile.Interfaces.Fields;
using MitaNex.Mobile.Models.Database;
using MitaNex.Mobile.Models.Database.Base;

namespace MitaNex.Mobile.Models.Domain.Forms;

/// <summary>
/// A field answered with a date (and for some kinds a time of day): what date and date-time fields share.
/// </summary>
[Serializable]
public abstract class DateValueField : Field, IDateField
{
    /// <summary>
    /// Value waiting to be applied by SetValueFromCloneIfExists; the subclasses' Clone sets it, and
    /// it is cleared once used.
    /// </summary>
    protected DateTime? _clonedValue;
    private DateTime? _value;

    protected DateValueField(DataCollectorField dataCollectorField, DataCollectorFieldValidationBase validation, string dataCollectorSubmissionReferenceID, string sectionInstanceID)
        : base(dataCollectorField, dataCollectorSubmissionReferenceID, sectionInstanceID)
    {
        // A validation object of any other type becomes null here, which turns the date window
        // check off.
        Validation = validation as DataCollectorFieldDateValidation;
    }

    protected DateValueField(DataCollectorField dataCollectorField, DataCollectorFieldValidationBase validation, DataCollectorSubmissionField dataCollectorSubmissionField)
        : base(dataCollectorField, dataCollectorSubmissionField)
    {
        Validation = validation as DataCollectorFieldDateValidation;

        // Tries the sortable "s" pattern that NewSubmissionValue writes, then a general invariant
        // parse; if the string is empty or both fail, the field starts empty. Assigning _value
        // directly keeps loading from marking the field dirty or raising a change.
        if (!string.IsNullOrEmpty(dataCollectorSubmissionField.SubmissionValue)
            && (DateTime.TryParseExact(dataCollectorSubmissionField.SubmissionValue, "s", CultureInfo.InvariantCulture, DateTimeStyles.None, out var value)
                || DateTime.TryParse(dataCollectorSubmissionField.SubmissionValue, CultureInfo.InvariantCulture, DateTimeStyles.None, out value)))
        {
            _value = Normalise(value);
        }
    }

    protected DateValueField(DateValueField field)
        : base(field)
    {
        _value = field._value;
        _clonedValue = field._clonedValue;
        // The copy gets its own validation object with four copied members, so editing one field's
        // validation leaves the other's untouched.
        Validation = field.Validation != null
            ? new DataCollectorFieldDateValidation
            {
                AfterOffsetInDays = field.Validation.AfterOffsetInDays,
                BeforeOffsetInDays = field.Validation.BeforeOffsetInDays,
                UniqueKey = field.Validation.UniqueKey,
                DataCollectorFieldReferenceID = field.Validation.DataCollectorFieldReferenceID
            }
            : null;
    }

    public DataCollectorFieldDateValidation Validation { get; set; }

    public DateTime? Value
    {
        get => _value;
        set
        {
            // Normalising before comparing means a value differing only in dropped parts, e.g.
            // seconds on a date-time field, counts as no change: no dirty flag and no
            // notification.
            var normalised = value.HasValue ? Normalise(value.Value) : (DateTime?)null;

            if (_value != normalised)
            {
                _value = normalised;
                IsDirty = true;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// Taken from the stored field's client update time, so the validation window moves whenever
    /// that time does.
    /// </summary>
    public DateTime LastChanged => DataCollectorSubmissionField.ClientUpdatedTimeStamp;

    public override bool HasValue => _value.HasValue;

    public override bool IsValid
    {
        get
        {
            // Empty values and fields without date validation defer to the base rule.
            if (!HasValue || Validation == null)
            {
                return base.IsValid;
            }

            // Both bounds are inclusive and compare whole dates; e.g. a last change on day D with
            // BeforeOffsetInDays 3 and AfterOffsetInDays 7 accepts D-3 through D+7, and a missing
            // offset leaves that side open.
            var reference = LastChanged.Date;

            return (!Validation.BeforeOffsetInDays.HasValue || Value.Value.Date >= reference.AddDays(-Validation.BeforeOffsetInDays.Value))
                && (!Validation.AfterOffsetInDays.HasValue || Value.Value.Date <= reference.AddDays(Validation.AfterOffsetInDays.Value));
        }
    }

    /// <summary>
    /// Clears the dirty flag without touching the value or raising a change.
    /// </summary>
    public void ResetFlags() => IsDirty = false;

    public override bool SetValueFromCloneIfExists()
    {
        // Applies the pending clone value only while the field is still empty, through the setter
        // so it is normalised and marked dirty, then discards it so it is used at most once;
        // returns whether it was applied.
        if (!HasValue && _clonedValue.HasValue)
        {
            Value = _clonedValue;
            _clonedValue = null;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Written without a time zone, so a value read back by the constructor has Kind Unspecified;
    /// null when empty.
    /// </summary>
    public override string NewSubmissionValue() => Value?.ToString("s", CultureInfo.InvariantCulture);

    public override void ClearValue() => Value = null;

    /// <summary>
    /// Anything that is not a DateTime, including null, clears the value.
    /// </summary>
    public override void SetValue(object value) => Value = value as DateTime?;

    /// <summary>The part of a date and time this kind of field keeps.</summary>
    protected abstract DateTime Normalise(DateTime value);
}
