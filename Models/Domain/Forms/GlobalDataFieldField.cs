/*
 * Holds a form field whose value is a list of options picked from a supplied option list, either
 * as a flat select or as a cascading select grouped by column. A field is built either empty for a
 * new submission or from a stored submission value that OptionHelper parses. Clone returns an
 * empty field and may park matching options in _clonedValue, which SetValueFromCloneIfExists moves
 * into Value only while the field is still empty. Assigning a different list to Value marks the
 * field dirty, and UpdateDataCollectorSubmissionField then writes the serialised options back to
 * the submission record.
 */
using MitaNex.Mobile.Comparers;
using MitaNex.Mobile.Controls.DataCollector;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Interfaces.Fields;
using MitaNex.Mobile.Models.Database;
using MitaNex.Mobile.ViewModels;

namespace MitaNex.Mobile.Models.Domain.Forms;

[Serializable]
public class GlobalDataFieldField : Field, ISelectField
{
    public GlobalDataFieldField(DataCollectorField dataCollectorField, string dataCollectorSubmissionReferenceID, string? sectionInstanceID, List<SelectOption> options, bool allowMultiSelect, bool isCascadingSelect, List<CascadingColumn> cascadingColumns) : base(dataCollectorField, dataCollectorSubmissionReferenceID, sectionInstanceID)
    {
        StringSplitIndex = dataCollectorField.StringSplitIndex;
        Options = options;
        CascadingColumns = cascadingColumns;
        AllowMultiSelect = allowMultiSelect;
        IsCascadingSelect = isCascadingSelect;
        // A new submission starts with no selection, so HasValue is false and TextValue is empty.
        _value = null;
    }

    public GlobalDataFieldField(DataCollectorField dataCollectorField, DataCollectorSubmissionField dataCollectorSubmissionField, List<SelectOption> options, bool allowMultiSelect, bool isCascadingSelect, List<CascadingColumn> cascadingColumns) : base(dataCollectorField, dataCollectorSubmissionField)
    {
        StringSplitIndex = dataCollectorField.StringSplitIndex;
        Options = options;
        CascadingColumns = cascadingColumns;
        AllowMultiSelect = allowMultiSelect;
        IsCascadingSelect = isCascadingSelect;

        //We need to check if options have been deleted in admin
        _value = OptionHelper.GetSelectOptionsWithCascadingColumnId(dataCollectorSubmissionField.SubmissionValue, options);
        // Cascading selects skip this step, so their stored options that are absent from the list
        // are not added back.
        if (!isCascadingSelect)
        {
            //Let's add the missing option
            foreach (SelectOption option in _value.OrderByDescending(o => o.Title))
            {
                // Matching is by title. The parameter options is the same list object as Options,
                // so each insert shows through Options. Walking titles in descending order and
                // inserting at index 0 leaves the deprecated entries first in ascending order:
                // missing stored B and A give A, B, then the live options.
                SelectOption? selectOption = Options.Where(o => o.Title == option.Title).FirstOrDefault();
                if (selectOption == null)
                {
                    option.IsDeprecated = true;
                    options.Insert(0, option);
                }
                else
                {
                    // A title that still exists takes the stored option's ReferenceID, so Clone's
                    // ReferenceID match between Options and Value finds it.
                    selectOption.ReferenceID = option.ReferenceID;
                }
            }
        }
    }

    /// <summary>
    /// Used by DeepClone. It builds new SelectOption and CascadingColumn instances for every item
    /// rather than sharing them, and it turns a null list into an empty one.
    /// </summary>
    public GlobalDataFieldField(GlobalDataFieldField field) : base(field)
    {
        AllowMultiSelect = field.AllowMultiSelect;
        IsCascadingSelect = field.IsCascadingSelect;
        Options = field.Options?.Select(c => new SelectOption(c)).ToList() ?? [];
        CascadingColumns = field.CascadingColumns?.Select(c => new CascadingColumn
        {
            ColumnId = c.ColumnId,
            SortOrder = c.SortOrder,
            Title = c.Title
        }).ToList() ?? [];
        StringSplitIndex = field.StringSplitIndex;
        _clonedValue = field._clonedValue?.Select(c => new SelectOption(c)).ToList() ?? [];
        _value = field._value?.Select(c => new SelectOption(c)).ToList() ?? [];
    }

    /// <summary>
    /// Options and columns are shallow copies, so the clone holds the same option objects. The
    /// selection is carried over only for a copyable definition with copyValue true, and then only
    /// as pending _clonedValue.
    /// </summary>
    public override Field Clone(string? sectionInstanceID = null, bool copyValue = false)
    {
        GlobalDataFieldField clonedField = new GlobalDataFieldField(DataCollectorField, DataCollectorSubmissionField.DataCollectorSubmissionLocalReferenceID, sectionInstanceID, Options.ToList(), AllowMultiSelect, IsCascadingSelect, CascadingColumns.ToList());

        if (DataCollectorField.IsCopyable && copyValue == true)
        {
            // The pending selection is picked from the clone's Options by ReferenceID. If Value
            // holds ReferenceIDs 3 and 7, the clone gets those two options, and a selected ID
            // missing from Options is dropped.
            clonedField._clonedValue = _value == null ? null : clonedField.Options.Where(o => _value.Select(a => a.ReferenceID).Contains(o.ReferenceID)).ToList();
        }

        return clonedField;
    }

    /// <summary>
    /// Returns true only when a pending selection was applied. It is cleared afterwards, so it
    /// cannot be applied a second time.
    /// </summary>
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

    public bool AllowMultiSelect { get; set; }

    public bool IsCascadingSelect { get; set; }

    /// <summary>
    /// Options and CascadingColumns are left out when the field is serialised.
    /// </summary>
    [field: NonSerialized]
    public IList<SelectOption> Options { get; set; }

    [field: NonSerialized]
    public IList<CascadingColumn> CascadingColumns { get; set; }

    public int? StringSplitIndex { get; set; }

    #region Properties

    /// <summary>
    /// _clonedValue holds a selection waiting from Clone, and _value is the live selection behind
    /// Value.
    /// </summary>
    private List<SelectOption>? _clonedValue { get; set; }
    private List<SelectOption>? _value { get; set; }

    public override string TextValue
    {
        get
        {
            // Cascading text groups titles by the order of CascadingColumns and sorts them
            // alphanumerically within each column. A selected option whose column id matches no
            // column is left out.
            if (IsCascadingSelect)
            {
                string text = String.Empty;
                foreach (CascadingColumn cascadingColumn in CascadingColumns)
                {
                    foreach (SelectOption selectOption in (Value ?? new List<SelectOption>()).Where(o =>
                                        o.CascadingColumnId == cascadingColumn.ColumnId).OrderBy(o => o.Title, new AlphanumericComparer()))
                    {
                        text += selectOption.Title + ", ";
                    }
                }
                // TrimEnd strips the trailing ", " separator. It would also strip any commas or
                // spaces that end the last title.
                return text.TrimEnd([' ', ',']);
            }
            else
            {
                IOrderedEnumerable<string>? sortedValue = Value?.Select(o => o.Title).OrderBy(t => t, new AlphanumericComparer());
                // HasValue guards the join because sortedValue is null when Value is null.
                return HasValue ? string.Join(", ", sortedValue) : string.Empty;
            }
        }
    }

    public override string TextValueForEmail
    {
        get
        {
            return TextValue;
        }
    }

    public override string TextValueForSummary
    {
        get
        {
            return TextValue;
        }
    }

    /// <summary>
    /// The setter compares list references. Mutating the current list and assigning it again does
    /// not mark the field dirty or raise a change notification.
    /// </summary>
    public List<SelectOption> Value
    {
        get
        {
            return _value;
        }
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
    #endregion

    /// <summary>
    /// Branching values are compared by title for flat selects and by ReferenceID text for
    /// cascading selects.
    /// </summary>
    private string GetSelectOptionBranchingValue(SelectOption option)
    {
        if (!IsCascadingSelect)
        {
            return option.Title;
        }

        return option.ReferenceID.ToString();
    }

    /// <summary>
    /// True when any selected option matches any given value. It is false for a null array or an
    /// empty selection.
    /// </summary>
    public bool HasSelectedOption(string[] optionText)
    {
        return Value?.Where(o => optionText?.Contains(GetSelectOptionBranchingValue(o)) == true).Any() == true;
    }

    /// <summary>
    /// A null array counts as satisfied, and an empty array also yields true through All.
    /// </summary>
    public bool HasAllOptionsSelected(string[] optionText)
    {
        if (optionText == null)
        {
            return true;
        }
        return optionText.All(o => Value?.Select(op => GetSelectOptionBranchingValue(op)).Contains(o) == true);
    }

    /// <summary>
    /// The counts must match and each given value must be selected. A null array with no selection
    /// is true, and selected A, B against [A] is false on the count.
    /// </summary>
    public bool HasSameOptionsSelected(string[] optionText)
    {
        return (optionText?.Length ?? 0) == (Value?.Count() ?? 0) && (optionText == null || optionText.All(o => Value?.Select(op => GetSelectOptionBranchingValue(op)).Contains(o) == true));
    }

    /// <summary>
    /// Only a dirty field rewrites SubmissionValue, so a loaded field left unchanged keeps its
    /// stored text. The section instance is written on every call.
    /// </summary>
    public override void UpdateDataCollectorSubmissionField()
    {
        if (IsDirty)
        {
            DataCollectorSubmissionField.SubmissionValue = NewSubmissionValue();
        }
        DataCollectorSubmissionField.SectionInstanceID = SectionInstanceID?.ToString();
    }

    /// <summary>
    /// A null or empty selection yields null rather than serialised text.
    /// </summary>
    public override string? NewSubmissionValue()
    {
        string? submissionValue = null;
        if (Value != null && Value.Count > 0)
        {
            submissionValue = OptionHelper.SerialiseOptions(Value);
        }

        return submissionValue;
    }

    public override bool HasValue
    {
        get
        {
            if (_value == null)
            {
                return false;
            }
            return _value.Count() > 0;
        }
    }

    public override void ClearValue()
    {
        Value = null;
    }

    /// <summary>
    /// An object that is not a List&lt;SelectOption&gt; becomes null through as, which clears the
    /// selection.
    /// </summary>
    public override void SetValue(object? value)
    {
        Value = value as List<SelectOption>;
    }

    /// <summary>
    /// Chooses the cascading or flat control by IsCascadingSelect and awaits InitialiseControl
    /// before returning it.
    /// </summary>
    public async override Task<BaseFieldControl> CreateControl(DataCollectorSubmissionViewModel viewModel, bool readOnly, Action<String, String>? openToolTipPDFAction = null)
    {
        if (IsCascadingSelect)
        {
            CascadingGlobalDataFieldFieldControl cascadingGlobalDataFieldFieldControl = new CascadingGlobalDataFieldFieldControl(this, viewModel, readOnly, openToolTipPDFAction);
            await cascadingGlobalDataFieldFieldControl.InitialiseControl();
            return cascadingGlobalDataFieldFieldControl;
        }
        GlobalDataFieldFieldControl globalDataFieldFieldControl = new GlobalDataFieldFieldControl(this, viewModel, readOnly, openToolTipPDFAction);
        await globalDataFieldFieldControl.InitialiseControl();
        return globalDataFieldFieldControl;
    }

    public override void SetValueFromField(Field field)
    {
        // Requires the exact type. The source's list object is assigned directly, so both fields
        // then share it.
        if (field.GetType() == typeof(GlobalDataFieldField))
        {
            Value = ((GlobalDataFieldField)field).Value;
        }
    }

    public override Field DeepClone()
    {
        return new GlobalDataFieldField(this);
    }

}
