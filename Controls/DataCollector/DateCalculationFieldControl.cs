/*
 * Shows a date calculation field's summary text in a read-only label and keeps that label in step
 * with the field. The constructor builds the label, subscribes to the field's PropertyChanged, and
 * lays out the field name above the value row through the base class's ConstructField. ClearValue
 * empties the field and persists the draft. Dispose removes the subscription.
 */
using MitaNex.Mobile.Models.Domain.Forms;
using MitaNex.Mobile.ViewModels;

namespace MitaNex.Mobile.Controls.DataCollector;

public class DateCalculationFieldControl : BaseFieldControl
{
    private readonly DateCalculationField _dateCalculationField;
    private readonly Label _valueLabel;

    public DateCalculationFieldControl(DateCalculationField dateCalculationField, DataCollectorSubmissionViewModel viewModel, bool readOnly, Action<string, string> openToolTipPDFAction)
        : base(dateCalculationField, viewModel, readOnly, openToolTipPDFAction)
    {
        _dateCalculationField = dateCalculationField;

        _valueLabel = new Label
        {
            Style = Application.Current.Resources[ValueLabelStyleName] as Style,
            LineBreakMode = LineBreakMode.TailTruncation,
            Text = dateCalculationField.TextValueForSummary
        };

        // This handler is removed in Dispose; without that, the field would keep this control
        // reachable and keep updating its label after disposal.
        dateCalculationField.PropertyChanged += DateCalculationField_PropertyChanged;

        ConstructField(
            new List<View>
            {
                CreateFieldLabel(dateCalculationField.FieldName, dateCalculationField.IsMandatory,
                    Application.Current.Resources["FormFieldRowLabelBlue"] as Style),
                new StackLayout
                {
                    Children =
                    {
                        CreateValueView(_valueLabel),
                        _minSizer
                    },
                    Margin = 0,
                    Orientation = StackOrientation.Horizontal
                }
            }, null, dateCalculationField);
    }

    private void DateCalculationField_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only Value changes refresh the label; other property changes on the field are ignored.
        if (e.PropertyName == nameof(DateCalculationField.Value))
        {
            _valueLabel.Text = _dateCalculationField.TextValueForSummary;
        }
    }

    public override async Task ClearValue(bool forceIfReadonly = false)
    {
        // A read-only control clears only when forceIfReadonly is true, and a field that already
        // has no value is left alone, so no draft is persisted.
        if ((!ReadOnly || forceIfReadonly) && _dateCalculationField.HasValue)
        {
            _dateCalculationField.ClearValue();
            await ViewModel.PersistDraftSubmission(_dateCalculationField);
        }
    }

    public override void Dispose()
    {
        base.Dispose();
        // Children are cleared after unsubscribing, so no late Value change can update a label
        // that is being torn down.
        _dateCalculationField.PropertyChanged -= DateCalculationField_PropertyChanged;
        Children.Clear();
    }
}
