/*
 * Shows a note field as a label with its summary text and, on tap, opens a modal note page to read
 * or edit it. An accepted edit is stored on the field, raised as a field-value change, persisted
 * to the draft submission and then moves focus on.
 */
using MitaNex.Mobile.CustomEventArgs;
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Models.Domain.Forms;
using MitaNex.Mobile.ViewModels;
using MitaNex.Mobile.Views;

namespace MitaNex.Mobile.Controls.DataCollector;

public class NoteFieldControl : BaseFieldControl
{
    private readonly NoteField _noteField;

    public NoteFieldControl(NoteField noteField, DataCollectorSubmissionViewModel viewModel, bool readOnly, Action<string, string> openToolTipPDFAction)
        : base(noteField, viewModel, readOnly, openToolTipPDFAction)
    {
        _noteField = noteField;

        var valueLabel = new Label
        {
            LineBreakMode = LineBreakMode.TailTruncation,
            Style = Application.Current.Resources[ValueLabelStyleName] as Style
        };

        valueLabel.SetBinding(Label.TextProperty, nameof(NoteField.TextValueForSummary));

        var grid = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto }
            }
        };

        grid.Add(CreateFieldLabel(noteField.FieldName, noteField.IsMandatory), 0, 0);
        grid.Add(CreateValueView(valueLabel), 0, 1);
        grid.Add(_minSizer, 0, 1);

        // A read-only control still opens the page when there is text to read, and the page gets
        // the read-only flag; a read-only empty note gets no tap at all.
        var recognisers = !ReadOnly || noteField.HasValue
            ? new[] { new TapGestureRecognizer { Command = new Command(async () => await OnTapped()) } }
            : Array.Empty<TapGestureRecognizer>();

        ConstructField(new View[] { grid }, recognisers, noteField);
    }

    public async Task OnTapped()
    {
        // A tap is ignored while the page is already open, or when unfocusing the entry controls
        // does not succeed.
        if (IsBusy || !await UnfocusAllEntryControls())
        {
            return;
        }

        IsBusy = true;

        try
        {
            var page = new NotePage(_noteField.Value, ReadOnly, _noteField.FieldName, _noteField.ToolTipText) { Title = _noteField.FieldName };
            await Navigation.PushModalAsync(page);
            page.SetNoteFocus();

            var (text, done) = await page.GetFieldValue();

            // Pops only when a modal is still on the stack, so PopModalAsync is not called on an
            // empty stack.
            if (Navigation.ModalStack.Count > 0)
            {
                await Navigation.PopModalAsync();
            }

            // Nothing is saved when the page was not confirmed, the control is read-only, the text
            // is unchanged, or IsUpdateAllowed refuses the new text.
            if (done && !ReadOnly && text != _noteField.Value && await IsUpdateAllowed(text))
            {
                _noteField.Value = text;
                OnFieldValueChanged(new FieldValueChangedEventArgs(_noteField.DataCollectorField.DataCollectorFieldReferenceID, _noteField));
                await ViewModel.PersistDraftSubmission(_noteField);

                // Focus moves on only when the note now holds a value, so emptying the text keeps
                // focus here.
                if (_noteField.HasValue)
                {
                    MoveToNextControl();
                }
            }
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
        }
        finally
        {
            IsBusy = false;
        }
    }

    public override async Task ClearValue(bool forceIfReadonly = false)
    {
        if ((!ReadOnly || forceIfReadonly) && _noteField.HasValue)
        {
            // Clearing raises no field-value change event, unlike an edit made on the page.
            _noteField.Value = null;
            await ViewModel.PersistDraftSubmission(_noteField);
        }
    }

    public override void Dispose()
    {
        base.Dispose();
        Children.Clear();
    }
}
