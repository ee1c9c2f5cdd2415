/*
 * Shows a form field's name with its chosen value's title beneath it, and can clear that value and
 * save the draft. The constructor builds a two-row grid, wraps it in a stack and hands it to
 * ConstructField. ClearValue empties the field only when editing is allowed or forced.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using MitaNex.Mobile.Models.Domain.Forms;
using MitaNex.Mobile.ViewModels;
namespace MitaNex.Mobile.Controls.DataCollector
{
    public class SetValueFieldControl : BaseFieldControl
    {
        private readonly SetValueField _setValueField;

        public SetValueFieldControl(SetValueField setValueField, DataCollectorSubmissionViewModel viewModel, bool readOnly, Action<string, string> openToolTipPDFAction) : base(setValueField, viewModel, readOnly, openToolTipPDFAction)
        {
            _setValueField = setValueField;
            var valueLabel = new Label
            {
                LineBreakMode = LineBreakMode.WordWrap,
                Style = Application.Current.Resources[ValueLabelStyleName] as Style,
            };
            var grid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            grid.Add(CreateFieldLabel(setValueField.FieldName, setValueField.IsMandatory, Application.Current.Resources["FormFieldRowLabelBlue"] as Style, pTopMargin: 5), 0, 0);
            grid.Add(CreateValueView(valueLabel), 0, 1);
            // Shares cell (0,1) with the value view, so the two overlap in the second row.
            grid.Add(_minSizer, 0, 1);

            StackLayout contentView = new StackLayout
            {
                Children = { grid }
            };
            ConstructField(contentView, setValueField);
            // The path resolves against the label's binding context, showing the Title of the
            // current Value.
            valueLabel.SetBinding(Label.TextProperty, $"Value.Title");
        }
        public override async Task ClearValue(bool forceIfReadonly = false)
        {
            if (!ReadOnly || forceIfReadonly)
            {
                // An already empty field is left alone, so no draft is saved for it.
                if (_setValueField.HasValue)
                {
                    _setValueField.Value = null;
                    await ViewModel.PersistDraftSubmission(_setValueField);
                }
            }
        }
        public override void Dispose()
        {
            base.Dispose();
            // Child views are removed only after the base cleanup has run.
            Children.Clear();
        }
    }
}
