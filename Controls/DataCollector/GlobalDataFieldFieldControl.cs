/*
 * Presents a global data field as an options field whose selection is bound to the field's Value
 * through MultiSelectConvertor. The base class drives option picking and calls back here for the
 * current selection, the options view model and the value to store. A PDF tooltip for the selected
 * option sits beside the value.
 */
using MitaNex.Mobile.Converters;
using MitaNex.Mobile.Models.Domain.Forms;
using MitaNex.Mobile.ViewModels;

namespace MitaNex.Mobile.Controls.DataCollector;

public class GlobalDataFieldFieldControl : OptionsFieldControl
{
    private readonly GlobalDataFieldField _globalDataFieldField;

    public GlobalDataFieldFieldControl(GlobalDataFieldField globalDataFieldField, DataCollectorSubmissionViewModel viewModel, bool readOnly, Action<string, string> openToolTipPDFAction)
        : base(globalDataFieldField, viewModel, readOnly, openToolTipPDFAction, new Binding(nameof(GlobalDataFieldField.Value), converter: new MultiSelectConvertor()))
    {
        _globalDataFieldField = globalDataFieldField;

        var optionPdfTooltip = CreateSelectOptionPdfTooltip(globalDataFieldField);
        // The tooltip shows or hides as Value changes, as decided by
        // SelectOptionPdfTooltipVisibleConverter.
        optionPdfTooltip.SetBinding(IsVisibleProperty, new Binding(nameof(GlobalDataFieldField.Value), converter: new SelectOptionPdfTooltipVisibleConverter()));
        AddBesideValue(optionPdfTooltip);
    }

    /// <summary>
    /// A null Value is reported as an empty selection.
    /// </summary>
    protected override IEnumerable<SelectOption> SelectedOptions => _globalDataFieldField.Value ?? [];

    protected override SelectOptionViewModel CreateOptionsViewModel() => new(_globalDataFieldField);

    /// <summary>
    /// An empty choice is stored as null rather than as an empty list.
    /// </summary>
    protected override object ValueFor(List<SelectOption> chosen) => chosen.Count > 0 ? chosen : null;
}
