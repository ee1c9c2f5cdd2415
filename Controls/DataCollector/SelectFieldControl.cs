/*
 * Adapts the options-field control to a single-select field: the held option is shown as a
 * one-item list, and only the first option chosen on the page becomes the value.
 */
using MitaNex.Mobile.Models.Domain.Forms;
using MitaNex.Mobile.ViewModels;

namespace MitaNex.Mobile.Controls.DataCollector;

public class SelectFieldControl : OptionsFieldControl
{
    private readonly SelectField _selectField;

    public SelectFieldControl(SelectField selectField, DataCollectorSubmissionViewModel viewModel, bool readOnly, Action<string, string> openToolTipPDFAction)
        : base(selectField, viewModel, readOnly, openToolTipPDFAction, new Binding(nameof(SelectField.TextValue)))
    {
        _selectField = selectField;
    }

    protected override IEnumerable<SelectOption> SelectedOptions => _selectField.Value == null ? [] : [_selectField.Value];

    protected override SelectOptionViewModel CreateOptionsViewModel() => new(_selectField);

    /// <summary>
    /// An empty choice yields null as the value.
    /// </summary>
    protected override object ValueFor(List<SelectOption> chosen) => chosen.FirstOrDefault();
}
