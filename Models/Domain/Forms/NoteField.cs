/*
 * Free-text note field whose value is a single string stored unchanged in the submission record.
 * Whitespace-only text counts as having no value: it is not carried into an empty field by a clone
 * and is saved as null.
 */
using MitaNex.Mobile.Controls.DataCollector;
using MitaNex.Mobile.Models.Database;
using MitaNex.Mobile.ViewModels;

namespace MitaNex.Mobile.Models.Domain.Forms;

[Serializable]
public class NoteField : Field
{
    /// <summary>
    /// Holds text carried over by Clone until SetValueFromCloneIfExists applies it to an empty
    /// field.
    /// </summary>
    private string _clonedValue;
    private string _value;

    public NoteField(DataCollectorField dataCollectorField, string dataCollectorSubmissionReferenceID, string sectionInstanceID)
        : base(dataCollectorField, dataCollectorSubmissionReferenceID, sectionInstanceID)
    {
    }

    public NoteField(DataCollectorField dataCollectorField, DataCollectorSubmissionField dataCollectorSubmissionField)
        : base(dataCollectorField, dataCollectorSubmissionField)
    {
        _value = dataCollectorSubmissionField.SubmissionValue;
    }

    public NoteField(NoteField field)
        : base(field)
    {
        _value = field._value;
        _clonedValue = field._clonedValue;
    }

    public string Value
    {
        get => _value;
        set
        {
            // Uses ordinal string comparison, so changing only case or spacing still makes the
            // field dirty.
            if (_value != value)
            {
                _value = value;
                IsDirty = true;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// The summary shows the trimmed text, and null becomes an empty string.
    /// </summary>
    public override string TextValueForSummary => Value?.Trim() ?? string.Empty;

    public override bool HasValue => !string.IsNullOrWhiteSpace(_value);

    public override Field Clone(string sectionInstanceID, bool copyValue)
    {
        var field = new NoteField(DataCollectorField, DataCollectorSubmissionField.DataCollectorSubmissionLocalReferenceID, sectionInstanceID);

        // Unlike MultiSelectField, the value is carried even when it is blank;
        // SetValueFromCloneIfExists then ignores blank text.
        if (DataCollectorField.IsCopyable && copyValue)
        {
            field._clonedValue = _value;
        }

        return field;
    }

    public override bool SetValueFromCloneIfExists()
    {
        if (!HasValue && !string.IsNullOrWhiteSpace(_clonedValue))
        {
            Value = _clonedValue;
            _clonedValue = null;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Whitespace-only notes are stored as null.
    /// </summary>
    public override string NewSubmissionValue() => HasValue ? Value : null;

    public override void ClearValue() => Value = null;

    public override void SetValue(object value) => Value = value as string;

    public override void SetValueFromField(Field field)
    {
        if (field is NoteField noteField)
        {
            Value = noteField.Value;
        }
    }

    public override Task<BaseFieldControl> CreateControl(DataCollectorSubmissionViewModel viewModel, bool readOnly, Action<string, string> openToolTipPDFAction = null)
    {
        return Task.FromResult<BaseFieldControl>(new NoteFieldControl(this, viewModel, readOnly, openToolTipPDFAction));
    }

    public override Field DeepClone() => new NoteField(this);
}
