/*
 * Time-of-day field whose value keeps only hours and minutes. It is paired with a date so it can
 * be stored as a sortable date-time string. Loading parses the stored string in the "s" format and
 * falls back to an invariant-culture parse, keeping the parsed date. Any new value has its seconds
 * truncated and resets the date to the corrected current day. The control is built through an
 * IControlFactory obtained from DependencyService.
 */
using MitaNex.Mobile.Controls.DataCollector;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Interfaces;
using MitaNex.Mobile.Interfaces.Fields;
using MitaNex.Mobile.Models.Database;
using MitaNex.Mobile.Models.Database.Base;
using MitaNex.Mobile.ViewModels;

namespace MitaNex.Mobile.Models.Domain.Forms;

[Serializable]
public class TimeField : Field, ITimeField
{
    private TimeSpan? _clonedValue;
    private TimeSpan? _value;
    /// <summary>
    /// Date part written together with the time on save. It is taken from the stored value on load
    /// and set to today on each change.
    /// </summary>
    private DateTime _valueDate;

    public TimeField(DataCollectorField dataCollectorField, DataCollectorFieldValidationBase validation, string dataCollectorSubmissionReferenceID, string sectionInstanceID)
        : base(dataCollectorField, dataCollectorSubmissionReferenceID, sectionInstanceID)
    {
        Validation = validation as DataCollectorFieldTimeValidation;
    }

    public TimeField(DataCollectorField dataCollectorField, DataCollectorFieldValidationBase validation, DataCollectorSubmissionField dataCollectorSubmissionField)
        : base(dataCollectorField, dataCollectorSubmissionField)
    {
        Validation = validation as DataCollectorFieldTimeValidation;

        if (!string.IsNullOrEmpty(dataCollectorSubmissionField.SubmissionValue)
            && (DateTime.TryParseExact(dataCollectorSubmissionField.SubmissionValue, "s", CultureInfo.InvariantCulture, DateTimeStyles.None, out var value)
                || DateTime.TryParse(dataCollectorSubmissionField.SubmissionValue, CultureInfo.InvariantCulture, DateTimeStyles.None, out value)))
        {
            _valueDate = value.Date;
            // Seconds are dropped, so a stored 14:37:52 loads as 14:37.
            _value = new TimeSpan(value.Hour, value.Minute, 0);
        }
    }

    public TimeField(TimeField field)
        : base(field)
    {
        _value = field._value;
        _valueDate = field._valueDate;
        _clonedValue = field._clonedValue;
        // Copies only the picker's initial time, UniqueKey and the field reference ID into the new
        // settings object.
        Validation = field.Validation != null
            ? new DataCollectorFieldTimeValidation
            {
                TimePickerInitialTimeInSeconds = field.Validation.TimePickerInitialTimeInSeconds,
                UniqueKey = field.Validation.UniqueKey,
                DataCollectorFieldReferenceID = field.Validation.DataCollectorFieldReferenceID
            }
            : null;
    }

    public DataCollectorFieldTimeValidation Validation { get; set; }

    public TimeSpan? Value
    {
        get => _value;
        set
        {
            // Truncates first, so 09:15:40 and 09:15:05 compare equal and do not make the field
            // dirty.
            var time = value.HasValue ? new TimeSpan(value.Value.Hours, value.Value.Minutes, 0) : (TimeSpan?)null;

            if (_value != time)
            {
                _value = time;
                // Any real change moves the date to today, even for a value that was loaded with
                // an earlier date.
                _valueDate = DateTimeHelper.TodayCorrected();
                IsDirty = true;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// The picker opens at the configured number of seconds (3600 gives 01:00), or otherwise at the
    /// corrected current time.
    /// </summary>
    public TimeSpan InitialPickerTime => Validation?.TimePickerInitialTimeInSeconds is int seconds
        ? TimeSpan.FromSeconds(seconds)
        : DateTimeHelper.NowCorrected().TimeOfDay;

    /// <summary>
    /// Adds the span to DateTime.MinValue only to format it as 24-hour "HH:mm"; for example, 9:05
    /// shows as "09:05".
    /// </summary>
    public override string TextValueForSummary => HasValue ? DateTime.MinValue.Add(Value.Value).ToString("HH:mm") : string.Empty;

    public override bool HasValue => _value.HasValue;

    /// <summary>
    /// Clears only the private dirty flag, so IsDirtyWithoutChanges can still keep IsDirty true.
    /// </summary>
    public void ResetFlags() => IsDirty = false;

    public override Field Clone(string sectionInstanceID, bool copyValue)
    {
        var field = new TimeField(DataCollectorField, Validation, DataCollectorSubmissionField.DataCollectorSubmissionLocalReferenceID, sectionInstanceID);

        if (DataCollectorField.IsCopyable && copyValue)
        {
            field._clonedValue = _value;
        }

        return field;
    }

    public override bool SetValueFromCloneIfExists()
    {
        if (!HasValue && _clonedValue.HasValue)
        {
            Value = _clonedValue;
            _clonedValue = null;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Combines the stored date with the time; for example, 14:37 becomes "yyyy-MM-ddT14:37:00" on
    /// that date.
    /// </summary>
    public override string NewSubmissionValue() => HasValue
        ? _valueDate.Date.Add(Value.Value).ToString("s", CultureInfo.InvariantCulture)
        : null;

    public override void ClearValue() => Value = null;

    /// <summary>
    /// Input that is not a TimeSpan clears the value.
    /// </summary>
    public override void SetValue(object value) => Value = value as TimeSpan?;

    public override void SetValueFromField(Field field)
    {
        if (field is TimeField timeField)
        {
            Value = timeField.Value;
        }
    }

    public override Task<BaseFieldControl> CreateControl(DataCollectorSubmissionViewModel viewModel, bool readOnly, Action<string, string> openToolTipPDFAction = null)
    {
        // Obtains the control from the IControlFactory registered with DependencyService.
        return Task.FromResult(DependencyService.Get<IControlFactory>().CreateTimeFieldControl(this, viewModel, readOnly, openToolTipPDFAction));
    }

    public override Field DeepClone() => new TimeField(this);
}
