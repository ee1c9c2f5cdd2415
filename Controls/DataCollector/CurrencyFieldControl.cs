/*
 * Builds a form row for a decimal currency value, either as an editable numeric entry or as a
 * read-only label. In edit mode a NumberValidationBehavior on the entry checks the input and
 * raises TextChanged, and Behavior_TextChanged parses the text, asks IsUpdateAllowed, then stores
 * the value and raises a field-changed event or restores the previous text. Losing focus persists
 * the draft through the view model when the input is valid, and otherwise shows an alert and
 * refocuses the entry. Every programmatic write to the entry text first detaches
 * Behavior_TextChanged so the write does not re-enter that update path.
 */
namespace MitaNex.Mobile.Controls.DataCollector;

using MitaNex.Mobile.Behaviors;
using MitaNex.Mobile.Converters;
using MitaNex.Mobile.CustomEventArgs;
using MitaNex.Mobile.Models.Database;
using MitaNex.Mobile.Models.Domain.Forms;
using MitaNex.Mobile.ViewModels;

using Microsoft.Maui.Controls;

using System;
using System.Linq;
using System.Threading.Tasks;

public class CurrencyFieldControl : BaseFieldControl
{
    private readonly CurrencyField _currencyField;
    private NumberValidationBehavior _numberValidationBehaviour;

    public NoPaddingEntry TextEntry { get; private set; }

    public CurrencyFieldControl(CurrencyField currencyField, DataCollectorSubmissionViewModel viewModel, bool readOnly, Action<string, string> openToolTipPDFAction)
        : base(currencyField, viewModel, readOnly, openToolTipPDFAction)
    {
        _currencyField = currencyField;

        if (!ReadOnly)
        {
            // The behavior is kept in a field so the handlers can query IsValid and detach or
            // reattach its TextChanged event around programmatic text writes.
            _numberValidationBehaviour = new NumberValidationBehavior(11, 2, minValue: currencyField.Validation?.MinValue, maxValue: currencyField.Validation?.MaxValue);
            TextEntry = new NoPaddingEntry
            {
                Keyboard = Microsoft.Maui.Keyboard.Numeric,
                Behaviors = { _numberValidationBehaviour },
                HorizontalOptions = LayoutOptions.Fill,
                Style = Application.Current.Resources["FormFieldRowInputText"] as Style,
            };
            TextEntry.Unfocused += OnTextEntryUnfocused;
            _numberValidationBehaviour.TextChanged += Behavior_TextChanged;

            NullableDecimalConverter converter = new();
            // OneTime fills the entry once from Value through the converter; after that Value
            // changes only through Behavior_TextChanged, not through the binding.
            Binding binding = new(nameof(CurrencyField.Value)) { Converter = converter, Mode = BindingMode.OneTime };
            TextEntry.SetBinding(Entry.TextProperty, binding);

            View[] fields = new[]
            {
                new VerticalStackLayout
                {
                    Children =
                    {
                        CreateFieldLabel(currencyField.FieldName, currencyField.IsMandatory),
                        CreateValueView(TextEntry)
                    }
                }
            };

            TapGestureRecognizer[] gestures = Array.Empty<TapGestureRecognizer>();
            if (!readOnly)
            {
                gestures = new[] {
                    new TapGestureRecognizer
                    {
                        // Tapping the row focuses this entry only when UnfocusAllEntryControls
                        // reports true.
                        Command = new Command(async () =>
                        {
                            if (await UnfocusAllEntryControls())
                            {
                                TextEntry.Focus();
                            };
                        })
                    }
                };
            }
            ConstructField(fields, gestures, currencyField);

            if (currencyField.DataCollectorSubmissionField.SubmissionValue == null)
            {
                currencyField.ResetFlags();
            }

            TextEntry.Completed += OnTextEntryCompleted;
        }
        else
        {
            Label valueLabel = new()
            {
                LineBreakMode = LineBreakMode.WordWrap,
                Style = Application.Current.Resources[ValueLabelStyleName] as Style,
                Text = currencyField.Value?.ToString()
            };
            
            // The read-only layout has two auto-height rows: the label sits in row 0, and the
            // value shares row 1 with _minSizer.
            Grid layout = new Grid();
            layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            layout.Add(CreateFieldLabel(currencyField.FieldName, currencyField.IsMandatory), 0, 0);
            layout.Add(CreateValueView(valueLabel), 0, 1);
            layout.Add(_minSizer, 0, 1);
            StackLayout constructedLayout = new StackLayout();
            constructedLayout.Add(layout);
            ConstructField(constructedLayout, currencyField);
        }
    }

    /// <summary>
    /// A valid value is committed and persisted; an invalid one keeps focus here until corrected.
    /// </summary>
    private async void OnTextEntryUnfocused(object sender, FocusEventArgs e)
    {
        if (_numberValidationBehaviour.IsValid())
        {
            _numberValidationBehaviour.CheckTextChanged();
            await ViewModel.PersistDraftSubmission(_currencyField);
        }
        else
        {
            await _numberValidationBehaviour.AlertNotValid();
            TextEntry.Focus();
        }
    }

    private void OnTextEntryCompleted(object sender, EventArgs e)
    {
        // Pressing Completed on invalid input leaves focus on this entry.
        if (_numberValidationBehaviour.IsValid())
        {
            MoveToNextControl();
        }
    }

    public override Task<bool> UnfocusControl(BaseFieldControl source)
    {
        TextEntry?.Unfocus();

        // The result is true when read-only or when no NumberValidationBehavior is found as the
        // entry's first behavior; otherwise it is that behavior's validity.
        return Task.FromResult(ReadOnly || ((TextEntry?.Behaviors?.FirstOrDefault() as NumberValidationBehavior)?.IsValid() ?? true));
    }

    public override bool SetValueFromCloneIfExists()
    {
        bool returnValue = base.SetValueFromCloneIfExists();

        // Runs only when the base copied a value and the field now has one; "0.##" gives 12.5 as
        // "12.5" and 3 as "3", and the handler is detached so this write skips IsUpdateAllowed.
        if (returnValue && this._currencyField.HasValue)
        {
            _numberValidationBehaviour.TextChanged -= Behavior_TextChanged;
            TextEntry.Text = this._currencyField.Value.Value.ToString("0.##");
            _numberValidationBehaviour.TextChanged += Behavior_TextChanged;
        }

        return returnValue;
    }

    public override async Task ClearValue(bool forceIfReadonly = false)
    {
        // Clears when the control is editable or the caller forces it; a field without a value is
        // left alone and nothing is persisted.
        if (!ReadOnly | forceIfReadonly)
        {
            if (this._currencyField.HasValue)
            {
                this._currencyField.Value = null;

                if (TextEntry is not null)
                {
                    // Both the handler and the behavior are detached while the text is emptied, so
                    // the blank text is neither validated nor turned into a value update, then
                    // both are reattached.
                    _numberValidationBehaviour.TextChanged -= Behavior_TextChanged;
                    TextEntry.Behaviors.Remove(_numberValidationBehaviour);

                    TextEntry.Text = "";

                    _numberValidationBehaviour.TextChanged += Behavior_TextChanged;
                    TextEntry.Behaviors.Add(_numberValidationBehaviour);
                }

                await ViewModel.PersistDraftSubmission(_currencyField);
            }
        }
    }

    private async void Behavior_TextChanged(object sender, TextChangedEventArgs e)
    {
        // Unparseable text, including an empty string, becomes null; for example "4.50" gives
        // 4.50, and "abc" gives null.
        decimal? newValue = decimal.TryParse(e.NewTextValue, out decimal parsedValue)
                            ? parsedValue
                            : null;
        // When the update is refused, the field keeps its old value and the entry text is rolled
        // back to e.OldTextValue.
        if (await IsUpdateAllowed(newValue))
        {
            _currencyField.Value = newValue;
            OnFieldValueChanged(new FieldValueChangedEventArgs(_currencyField.DataCollectorField.DataCollectorFieldReferenceID, _currencyField));
        }
        else
        {
            (sender as NumberValidationBehavior).TextChanged -= Behavior_TextChanged;
            // The handler is detached around this write so restoring the old text does not raise
            // another TextChanged and loop.
            TextEntry.Text = e.OldTextValue;
            (sender as NumberValidationBehavior).TextChanged += Behavior_TextChanged;
        }
    }

    public override void Dispose()
    {
        // Tears down after the base: unhooks the entry and behavior handlers, disposes the entry,
        // and clears the children.
        base.Dispose();

        if (TextEntry is not null)
        {
            TextEntry.Unfocused -= OnTextEntryUnfocused;
            TextEntry.Completed -= OnTextEntryCompleted;
            TextEntry.TextChanged -= Behavior_TextChanged;
            TextEntry.Dispose();
        }
        if (_numberValidationBehaviour is not null)
        {
            _numberValidationBehaviour.TextChanged -= Behavior_TextChanged;
        }

        Children.Clear();
    }
}
