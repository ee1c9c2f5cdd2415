/*
 * Shows a calculated field as a row with a blue-styled name label above a value label bound to the
 * field's Value, shown as hours and minutes through DecimalToTimeConverter when the field asks for
 * it. Clearing sets Value to null and persists the draft through the view model, and Dispose
 * empties the row's children.
 */
using MitaNex.Mobile.Models.Domain.Forms;
using MitaNex.Mobile.ViewModels;
using DecimalToTimeConverter = MitaNex.Mobile.Converters.DecimalToTimeConverter;

namespace MitaNex.Mobile.Controls.DataCollector;

public class CalculationFieldControl : BaseFieldControl
{
    private readonly CalculationField _calculationField;

    public CalculationFieldControl(CalculationField calculationField,
        DataCollectorSubmissionViewModel viewModel,
        bool readOnly,
        Action<string, string> openToolTipPDFAction)
        : base(calculationField, viewModel, readOnly, openToolTipPDFAction)
    {
        _calculationField = calculationField;

        var valueLabel = new Label
        {
            Style = Application.Current.Resources[ValueLabelStyleName] as Style,
            LineBreakMode = LineBreakMode.TailTruncation,
        };

        // ConstructField sets the field as the BindingContext, so the Value binding added below
        // still resolves against this field.
        ConstructField(
            new List<View>
            {
                CreateFieldLabel(calculationField.FieldName, calculationField.IsMandatory,
                    Application.Current.Resources["FormFieldRowLabelBlue"] as Style),
                new StackLayout
                {
                    Children =
                    {
                        CreateValueView(valueLabel),
                        _minSizer
                    },
                    Margin = 0,
                    Orientation = StackOrientation.Horizontal
                }
            }, null, calculationField);

        // The converter choice is made once, at construction.
        if (_calculationField.ConvertToHoursAndMinutes)
        {
            valueLabel.SetBinding(Label.TextProperty,
                new Binding("Value", converter: new DecimalToTimeConverter()));
        }
        else
        {
            valueLabel.SetBinding(Label.TextProperty,
                new Binding("Value"));
        }
    }

    /// <summary>
    /// Clears only when the control is writable or the clear is forced, and only when a value
    /// exists, so an empty field is not persisted again.
    /// </summary>
    public override async Task ClearValue(bool forceIfReadonly = false)
    {
        if ((!ReadOnly || forceIfReadonly) && _calculationField.HasValue)
        {
            _calculationField.Value = null;
            await ViewModel.PersistDraftSubmission(_calculationField);
        }
    }

    public override void Dispose()
    {
        base.Dispose();

        // Removes the row's views after the base disposal.
        Children.Clear();
    }
}
