/*
 * Adapts the options-field control to a multi-select field, where the whole list chosen on the
 * option page becomes the value and the label shows TextValue.
 */
using MitaNex.Mobile.Models.Domain.Forms;
using MitaNex.Mobile.ViewModels;

namespace MitaNex.Mobile.Controls.DataCollector;

public class MultiSelectFieldControl : OptionsFieldControl
{
    private readonly MultiSelectField _selectField;

    public MultiSelectFieldControl(MultiSelectField selectField, DataCollectorSubmissionViewModel viewModel, bool readOnly, Action<string, string> openToolTipPDFAction)
        : base(selectField, viewModel, readOnly, openToolTipPDFAction, new Binding(nameof(MultiSelectField.TextValue)))
    {
        _selectField = selectField;
    }

    /// <summary>
    /// A null value reads as no options, so the base class's change test compares against an empty
    /// set.
    /// </summary>
    protected override IEnumerable<SelectOption> SelectedOptions => _selectField.Value ?? [];

    protected override SelectOptionViewModel CreateOptionsViewModel() => new(_selectField);

    protected override object ValueFor(List<SelectOption> chosen) => chosen;
}
