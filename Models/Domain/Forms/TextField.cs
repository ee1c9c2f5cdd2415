/*
 * Text field with optional minimum and maximum length checks taken from its text validation
 * settings. The string is stored as entered. Validation runs only when there is a value, so an
 * empty field is left to the mandatory check. Deep clones copy the validation settings into a new
 * object.
 */
using MitaNex.Mobile.Controls.DataCollector;
using MitaNex.Mobile.Models.Database;
using MitaNex.Mobile.Models.Database.Base;
using MitaNex.Mobile.ViewModels;

namespace MitaNex.Mobile.Models.Domain.Forms;

[Serializable]
public class TextField : Field
{
    private string _clonedValue;
    private string _value;

    public TextField(DataCollectorField dataCollectorField, DataCollectorFieldValidationBase validation, string dataCollectorSubmissionReferenceID, string sectionInstanceID)
        : base(dataCollectorField, dataCollectorSubmissionReferenceID, sectionInstanceID)
    {
        // Validation settings of any other type become null, which disables the length checks.
        Validation = validation as DataCollectorFieldTextValidation;
    }

    public TextField(DataCollectorField dataCollectorField, DataCollectorFieldValidationBase validation, DataCollectorSubmissionField dataCollectorSubmissionField)
        : base(dataCollectorField, dataCollectorSubmissionField)
    {
        Validation = validation as DataCollectorFieldTextValidation;
        _value = dataCollectorSubmissionField.SubmissionValue;
    }

    public TextField(TextField field)
        : base(field)
    {
        _value = field._value;
        _clonedValue = field._clonedValue;
        // Copies only MinLength, MaxLength, UniqueKey and the field reference ID into the new
        // settings object.
        Validation = field.Validation != null
            ? new DataCollectorFieldTextValidation
            {
                MinLength = field.Validation.MinLength,
                MaxLength = field.Validation.MaxLength,
                UniqueKey = field.Validation.UniqueKey,
                DataCollectorFieldReferenceID = field.Validation.DataCollectorFieldReferenceID
            }
            : null;
    }

    public DataCollectorFieldTextValidation Validation { get; set; }

    public string Value
    {
        get => _value;
        set
        {
            if (_value != value)
            {
                _value = value;
                IsDirty = true;
                OnPropertyChanged();
            }
        }
    }

    public override string TextValueForSummary => Value ?? string.Empty;

    /// <summary>
    /// Unlike NoteField, whitespace-only text counts as a value.
    /// </summary>
    public override bool HasValue => !string.IsNullOrEmpty(_value);

    public override bool IsValid
    {
        get
        {
            if (!HasValue || Validation == null)
            {
                return base.IsValid;
            }

            // Length counts UTF-16 characters. With MinLength 3 and MaxLength 10, "ab" fails,
            // "abc" passes, and an 11-character string fails.
            return (!Validation.MinLength.HasValue || Value.Length >= Validation.MinLength.Value)
                && (!Validation.MaxLength.HasValue || Value.Length <= Validation.MaxLength.Value);
        }
    }

    public override Field Clone(string sectionInstanceID, bool copyValue)
    {
        var field = new TextField(DataCollectorField, Validation, DataCollectorSubmissionField.DataCollectorSubmissionLocalReferenceID, sectionInstanceID);

        // Carries the value even when it is null or empty; SetValueFromCloneIfExists ignores an
        // empty value.
        if (DataCollectorField.IsCopyable && copyValue)
        {
            field._clonedValue = _value;
        }

        return field;
    }

    public override bool SetValueFromCloneIfExists()
    {
        if (!HasValue && !string.IsNullOrEmpty(_clonedValue))
        {
            Value = _clonedValue;
            _clonedValue = null;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Stored exactly as held, so an empty string is saved as an empty string rather than null.
    /// </summary>
    public override string NewSubmissionValue() => Value;

    public override void ClearValue() => Value = null;

    /// <summary>
    /// Input that is not a string clears the value.
    /// </summary>
    public override void SetValue(object value) => Value = value as string;

    public override void SetValueFromField(Field field)
    {
        if (field is TextField textField)
        {
            Value = textField.Value;
        }
    }

    public override Task<BaseFieldControl> CreateControl(DataCollectorSubmissionViewModel viewModel, bool readOnly, Action<string, string> openToolTipPDFAction = null)
    {
        return Task.FromResult<BaseFieldControl>(new TextFieldControl(this, viewModel, readOnly, openToolTipPDFAction));
    }

    public override Field DeepClone() => new TextField(this);
}
