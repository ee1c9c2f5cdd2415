/*
 * Field whose value is a set of options chosen from a shared option list. Loading a stored record
 * matches each saved option first by reference ID and then by title. An option with no match is
 * inserted at the top of the list and marked deprecated, so old answers still display. Changes are
 * detected by comparing sets of reference IDs, so reordering the selection doesn't make the field
 * dirty. Values serialise through OptionHelper, and copies between fields match options by title.
 */
using MitaNex.Mobile.Comparers;
using MitaNex.Mobile.Controls.DataCollector;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Interfaces.Fields;
using MitaNex.Mobile.Models.Database;
using MitaNex.Mobile.ViewModels;

namespace MitaNex.Mobile.Models.Domain.Forms;

[Serializable]
public class MultiSelectField : Field, ISelectField
{
    /// <summary>
    /// Holds options carried over by Clone. SetValueFromCloneIfExists applies them later, but only
    /// if the field is still empty.
    /// </summary>
    private List<SelectOption> _clonedValue;
    private List<SelectOption> _value;

    public MultiSelectField(DataCollectorField dataCollectorField, string dataCollectorSubmissionReferenceID, string sectionInstanceID, List<SelectOption> options)
        : base(dataCollectorField, dataCollectorSubmissionReferenceID, sectionInstanceID)
    {
        Options = options;
        _value = new List<SelectOption>();
    }

    public MultiSelectField(DataCollectorField dataCollectorField, DataCollectorSubmissionField dataCollectorSubmissionField, List<SelectOption> options)
        : base(dataCollectorField, dataCollectorSubmissionField)
    {
        Options = options;
        _value = new List<SelectOption>();

        foreach (var selected in OptionHelper.GetSelectOptions(dataCollectorSubmissionField.SubmissionValue))
        {
            var option = Options.FirstOrDefault(o => o.ReferenceID == selected.ReferenceID);

            if (option == null)
            {
                // A title match adopts the saved reference ID. This changes that option object in
                // the list, so later lookups by ID find it.
                option = Options.FirstOrDefault(o => o.Title == selected.Title);

                if (option == null)
                {
                    // Unknown saved options are kept but flagged. Insert modifies the list the
                    // caller passed in.
                    selected.IsDeprecated = true;
                    Options.Insert(0, selected);
                    option = selected;
                }
                else
                {
                    option.ReferenceID = selected.ReferenceID;
                }
            }

            _value.Add(option);
        }
    }

    public MultiSelectField(MultiSelectField field)
        : base(field)
    {
        // Options and selected values are each copied into new SelectOption instances, so the
        // clone's value items are distinct objects from its Options items.
        Options = field.Options?.Select(o => new SelectOption(o)).ToList();
        _value = field._value?.Select(o => new SelectOption(o)).ToList();
        _clonedValue = field._clonedValue?.Select(o => new SelectOption(o)).ToList();
    }

    /// <summary>
    /// Left null after binary deserialisation, because the backing field is not serialised.
    /// </summary>
    [field: NonSerialized]
    public IList<SelectOption> Options { get; set; }

    public List<SelectOption> Value
    {
        get => _value;
        set
        {
            // Null clears the value to an empty list. The value is replaced only when the set of
            // reference IDs differs; for example, assigning [B, A] over [A, B] is ignored.
            var newValue = value ?? new List<SelectOption>();

            if (!newValue.Select(o => o.ReferenceID).ToHashSet().SetEquals(_value?.Select(o => o.ReferenceID) ?? []))
            {
                _value = newValue;
                IsDirty = true;
                OnPropertyChanged();
            }
        }
    }

    /// <summary>
    /// Joins the titles, sorted with AlphanumericComparer, using a comma and a space.
    /// </summary>
    public override string TextValue => HasValue
        ? string.Join(", ", Value.Select(o => o.Title).OrderBy(t => t, new AlphanumericComparer()))
        : string.Empty;

    public override string TextValueForSummary => TextValue;

    public override bool HasValue => _value?.Count > 0;

    public bool HasSelectedOption(string[] optionText)
    {
        // True if any selected title appears in optionText. A null optionText gives false.
        return Value?.Any(o => optionText?.Contains(o.Title) == true) == true;
    }

    public bool HasAllOptionsSelected(string[] optionText)
    {
        // A null optionText counts as all selected. Otherwise every listed title must be chosen,
        // and extra selections are allowed.
        return optionText == null || optionText.All(o => Value?.Any(v => v.Title == o) == true);
    }

    public bool HasSameOptionsSelected(string[] optionText)
    {
        // The counts must also match: selected {A, B} against ["A", "B"] is true, but against
        // ["A"] it is false.
        return (optionText?.Length ?? 0) == (Value?.Count ?? 0) && HasAllOptionsSelected(optionText);
    }

    public override Field Clone(string sectionInstanceID, bool copyValue)
    {
        var field = new MultiSelectField(DataCollectorField, DataCollectorSubmissionField.DataCollectorSubmissionLocalReferenceID, sectionInstanceID, Options.ToList());

        // Carries the value only for copyable fields and only when it is non-empty. The new field
        // holds it aside instead of using it as its value.
        if (DataCollectorField.IsCopyable && copyValue && HasValue)
        {
            field._clonedValue = _value.ToList();
        }

        return field;
    }

    public override bool SetValueFromCloneIfExists()
    {
        if (!HasValue && _clonedValue?.Count > 0)
        {
            Value = _clonedValue;
            _clonedValue = null;
            return true;
        }

        return false;
    }

    public override string NewSubmissionValue()
    {
        return HasValue ? OptionHelper.SerialiseOptions(Value) : null;
    }

    public override void ClearValue() => Value = null;

    public override void SetValue(object value)
    {
        Value = value is SelectOption option ? new List<SelectOption> { option } : (value as IEnumerable<SelectOption>)?.ToList();
    }

    public override void SetValueFromField(Field field)
    {
        if (field is MultiSelectField multiSelectField)
        {
            // Picks the options in this field's own list whose titles appear in the source, so
            // only titles present here transfer.
            Value = Options.Where(o => multiSelectField.Value?.Any(v => v.Title == o.Title) == true).ToList();
        }
    }

    public override async Task<BaseFieldControl> CreateControl(DataCollectorSubmissionViewModel viewModel, bool readOnly, Action<string, string> openToolTipPDFAction = null)
    {
        var control = new MultiSelectFieldControl(this, viewModel, readOnly, openToolTipPDFAction);
        await control.InitialiseControl();
        return control;
    }

    public override Field DeepClone() => new MultiSelectField(this);
}
