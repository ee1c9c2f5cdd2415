/*
 * Single-choice field whose value is one option from a shared list. Loading takes only the first
 * option in the stored value and resolves it by reference ID, then by title. If neither matches,
 * the option is inserted deprecated at the top of the list. Changes are detected by reference ID.
 * The choice serialises as a one-item option list, and copies between fields match by title.
 */
using MitaNex.Mobile.Controls.DataCollector;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Interfaces.Fields;
using MitaNex.Mobile.Models.Database;
using MitaNex.Mobile.ViewModels;

namespace MitaNex.Mobile.Models.Domain.Forms;

[Serializable]
public class SelectField : Field, ISelectField
{
    /// <summary>
    /// Holds the option carried over by Clone, which SetValueFromCloneIfExists applies only to an
    /// empty field.
    /// </summary>
    private SelectOption _clonedValue;
    private SelectOption _value;

    public SelectField(DataCollectorField dataCollectorField, string dataCollectorSubmissionReferenceID, string sectionInstanceID, List<SelectOption> options)
        : base(dataCollectorField, dataCollectorSubmissionReferenceID, sectionInstanceID)
    {
        Options = options;
    }

    public SelectField(DataCollectorField dataCollectorField, DataCollectorSubmissionField dataCollectorSubmissionField, List<SelectOption> options)
        : base(dataCollectorField, dataCollectorSubmissionField)
    {
        Options = options;

        var selected = OptionHelper.GetSelectOptions(dataCollectorSubmissionField.SubmissionValue).FirstOrDefault();

        if (selected != null)
        {
            _value = Options.FirstOrDefault(o => o.ReferenceID == selected.ReferenceID);

            if (_value == null)
            {
                var sameTitle = Options.FirstOrDefault(o => o.Title == selected.Title);

                if (sameTitle == null)
                {
                    // Inserting modifies the list the caller passed in.
                    selected.IsDeprecated = true;
                    Options.Insert(0, selected);
                    _value = selected;
                }
                else
                {
                    // A title match adopts the stored reference ID, which changes the option
                    // object held in the list.
                    sameTitle.ReferenceID = selected.ReferenceID;
                    _value = sameTitle;
                }
            }
        }
    }

    public SelectField(SelectField field)
        : base(field)
    {
        Options = field.Options?.Select(o => new SelectOption(o)).ToList();
        _value = field._value == null ? null : new SelectOption(field._value);
        _clonedValue = field._clonedValue == null ? null : new SelectOption(field._clonedValue);
    }

    /// <summary>
    /// Left null after binary deserialisation, because the backing field is not serialised.
    /// </summary>
    [field: NonSerialized]
    public IList<SelectOption> Options { get; set; }

    public int? StringSplitIndex => DataCollectorField.StringSplitIndex;

    public SelectOption Value
    {
        get => _value;
        set
        {
            // Compares by reference ID, so assigning a different object for the same option is
            // ignored and the current object is kept.
            if (_value?.ReferenceID != value?.ReferenceID)
            {
                _value = value;
                IsDirty = true;
                OnPropertyChanged();
            }
        }
    }

    public override string TextValue => Value?.Title ?? string.Empty;

    public override string TextValueForSummary => TextValue;

    public override bool HasValue => _value != null;

    public bool HasSelectedOption(string[] optionText)
    {
        // False when nothing is selected or optionText is null.
        return optionText != null && HasValue && optionText.Contains(Value.Title);
    }

    public bool HasAllOptionsSelected(string[] optionText)
    {
        // True for a null or empty optionText. Otherwise every entry must equal the one selected
        // title, so ["A", "B"] always gives false.
        return optionText == null || optionText.All(o => Value?.Title == o);
    }

    public bool HasSameOptionsSelected(string[] optionText)
    {
        // Requires exactly one entry, and it must equal the selected title.
        return optionText?.Length == 1 && HasAllOptionsSelected(optionText);
    }

    public override Field Clone(string sectionInstanceID, bool copyValue)
    {
        var field = new SelectField(DataCollectorField, DataCollectorSubmissionField.DataCollectorSubmissionLocalReferenceID, sectionInstanceID, Options.ToList());

        // Unlike MultiSelectField, an empty value is carried as null, which
        // SetValueFromCloneIfExists later ignores.
        if (DataCollectorField.IsCopyable && copyValue)
        {
            field._clonedValue = _value;
        }

        return field;
    }

    public override bool SetValueFromCloneIfExists()
    {
        if (!HasValue && _clonedValue != null)
        {
            Value = _clonedValue;
            _clonedValue = null;
            return true;
        }

        return false;
    }

    public override string NewSubmissionValue()
    {
        // Wrapped in a one-element array so it goes through the same serialiser used for
        // multi-select values.
        return Value == null ? null : OptionHelper.SerialiseOptions(new[] { Value });
    }

    public override void ClearValue() => Value = null;

    public override void SetValue(object value)
    {
        // Accepts either a single option or a sequence, from which it takes the first item. Any
        // other input clears the value.
        Value = value as SelectOption ?? (value as IEnumerable<SelectOption>)?.FirstOrDefault();
    }

    public override void SetValueFromField(Field field)
    {
        if (field is SelectField selectField)
        {
            // Maps by title onto this field's own option object. If no title matches, the value is
            // cleared.
            Value = selectField.Value == null
                ? null
                : Options.FirstOrDefault(o => o.Title == selectField.Value.Title);
        }
    }

    public override async Task<BaseFieldControl> CreateControl(DataCollectorSubmissionViewModel viewModel, bool readOnly, Action<string, string> openToolTipPDFAction = null)
    {
        var control = new SelectFieldControl(this, viewModel, readOnly, openToolTipPDFAction);
        await control.InitialiseControl();
        return control;
    }

    public override Field DeepClone() => new SelectField(this);
}
