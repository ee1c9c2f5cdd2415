using MitaNex.Mobile.Controls.DataCollector;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Interfaces;
using MitaNex.Mobile.Interfaces.Fields;
using MitaNex.Mobile.Models.Database;
using MitaNex.Mobile.Models.Database.Base;
using MitaNex.Mobile.ViewModels;

namespace MitaNex.Mobile.Models.Domain.Forms;

[Serializable]
public class DateField : Field, IDateField
{
    private DateTime? _clonedValue;
    private DateTime? _value;

    public DateField(DataCollectorField dataCollectorField, DataCollectorFieldValidationBase validation, string dataCollectorSubmissionReferenceID, string sectionInstanceID)
        : base(dataCollectorField, dataCollectorSubmissionReferenceID, sectionInstanceID)
    {
        Validation = validation as DataCollectorFieldDateValidation;
    }

    public DateField(DataCollectorField dataCollectorField, DataCollectorFieldValidationBase validation, DataCollectorSubmissionField dataCollectorSubmissionField)
        : base(dataCollectorField, dataCollectorSubmissionField)
    {
        Validation = validation as DataCollectorFieldDateValidation;
        _value = ParseSubmissionValue(dataCollectorSubmissionField.SubmissionValue);
    }

    public DateField(DateField field)
        : base(field)
    {
        _value = field._value;
        _clonedValue = field._clonedValue;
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
            var date = value?.Date;

            if (_value != date)
            {
                _value = date;
                IsDirty = true;
                OnPropertyChanged();
            }
        }
    }

    public DateTime LastChanged => DataCollectorSubmissionField.ClientUpdatedTimeStamp;

    public override string TextValue => HasValue ? Value.Value.ToLongDate() : string.Empty;

    public override string TextValueForSummary => HasValue ? Value.Value.ToString("d") : string.Empty;

    public override bool HasValue => _value.HasValue;

    public override bool IsValid
    {
        get
        {
            if (!HasValue || Validation == null)
            {
                return base.IsValid;
            }

            var reference = LastChanged.Date;

            return (!Validation.BeforeOffsetInDays.HasValue || Value.Value >= reference.AddDays(-Validation.BeforeOffsetInDays.Value))
                && (!Validation.AfterOffsetInDays.HasValue || Value.Value <= reference.AddDays(Validation.AfterOffsetInDays.Value));
        }
    }

    public void ResetFlags() => IsDirty = false;

    public override Field Clone(string sectionInstanceID, bool copyValue)
    {
        var field = new DateField(DataCollectorField, Validation, DataCollectorSubmissionField.DataCollectorSubmissionLocalReferenceID, sectionInstanceID);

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

    public override string NewSubmissionValue() => Value?.ToString("s", CultureInfo.InvariantCulture);

    public override void ClearValue() => Value = null;

    public override void SetValue(object value) => Value = value as DateTime?;

    public override void SetValueFromField(Field field)
    {
        if (field is DateField dateField)
        {
            Value = dateField.Value;
        }
    }

    public override Task<BaseFieldControl> CreateControl(DataCollectorSubmissionViewModel viewModel, bool readOnly, Action<string, string> openToolTipPDFAction = null)
    {
        return Task.FromResult(DependencyService.Get<IControlFactory>().CreateDateFieldControl(this, viewModel, readOnly, openToolTipPDFAction));
    }

    public override Field DeepClone() => new DateField(this);

    private static DateTime? ParseSubmissionValue(string submissionValue)
    {
        if (string.IsNullOrEmpty(submissionValue))
        {
            return null;
        }

        if (DateTime.TryParseExact(submissionValue, "s", CultureInfo.InvariantCulture, DateTimeStyles.None, out var value)
            || DateTime.TryParse(submissionValue, CultureInfo.InvariantCulture, DateTimeStyles.None, out value))
        {
            return value.Date;
        }

        return null;
    }
}
