/*
 * Renders a numeric form field as an editable entry with a validation behavior or, when read-only,
 * as a plain label. In edit mode, the behavior reports text changes, which are parsed to a
 * nullable decimal. If IsUpdateAllowed agrees, the value is written to the field and announced
 * through OnFieldValueChanged; otherwise the previous text is restored. Losing focus saves the
 * draft when the text is valid, or shows an alert and takes focus back. Whenever the code sets
 * Text itself, it detaches Behavior_TextChanged first and reattaches it afterwards, so that change
 * is not treated as user input.
 */
using MitaNex.Mobile.Behaviors;
using MitaNex.Mobile.Converters;
using MitaNex.Mobile.CustomEventArgs;
using MitaNex.Mobile.Models.Domain.Forms;
using MitaNex.Mobile.ViewModels;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui;
using Microsoft.Maui.Controls.Shapes;

namespace MitaNex.Mobile.Controls.DataCollector
{
    public class NumberFieldControl : BaseFieldControl
    {
        private NumberField _numberField;

        private NumberValidationBehavior _numberValidationBehaviour;

        public NoPaddingEntry TextEntry { get; private set; }

        public Label Control { get; private set; }

        public NumberFieldControl(NumberField numberField, DataCollectorSubmissionViewModel viewModel, bool readOnly, Action<string, string> openToolTipPDFAction) : base(numberField, viewModel, readOnly, openToolTipPDFAction)
        {
            _numberField = numberField;
            if (!ReadOnly)
            {
                // If Validation is null, each limit passed here is null.
                _numberValidationBehaviour = new NumberValidationBehavior(11, 5, numberField.Validation?.MinValue, numberField.Validation?.MaxValue, numberField.Validation?.SetDecimalPlaces);

                TextEntry = new NoPaddingEntry
                {
                    Behaviors = { _numberValidationBehaviour },
                    Keyboard = Keyboard.Numeric,
                    Style = Application.Current.Resources["FormFieldRowInputText"] as Style,
                    HorizontalOptions = LayoutOptions.Fill
                };
                TextEntry.Unfocused += OnTextEntryUnfocused;
                _numberValidationBehaviour.TextChanged += Behavior_TextChanged;
                var converter = new NullableDecimalConverter();
                // The OneTime binding fills the entry from Value once, through the converter;
                // after that, edits reach the field only through Behavior_TextChanged.
                TextEntry.SetBinding(Entry.TextProperty, new Binding("Value", converter: converter, mode: BindingMode.OneTime));

                ConstructField([
                        new VerticalStackLayout
                        {
                            CreateFieldLabel(numberField.FieldName, numberField.IsMandatory, null, 5),
                            CreateValueView(TextEntry)
                        }
            ], [new TapGestureRecognizer { Command = new Command(async () => {
                // A tap on the row first unfocuses every entry control, and focus moves here only
                // when that call returns true.
                if (await UnfocusAllEntryControls())
                {
                    TextEntry.Focus();
                };
            }) }], numberField);
                // A field that has no submission value yet starts with its flags reset.
                if (numberField.DataCollectorSubmissionField.SubmissionValue == null)
                    numberField.ResetFlags();
                TextEntry.Completed += OnTextEntryCompleted;
            }
            else
            {
                // In read-only mode there is no entry or behavior; the label shows
                // Value.ToString(), which is empty when Value is null.
                Control = new Label()
                {
                    Style = Application.Current.Resources[ValueLabelStyleName] as Style,
                    Text = numberField.Value.ToString(),
                    LineBreakMode = LineBreakMode.CharacterWrap
                };

                ConstructField([CreateFieldLabel(numberField.FieldName, numberField.IsMandatory), CreateValueView(Control)], null, numberField);
            }
        }

        private async void OnTextEntryUnfocused(object sender, FocusEventArgs e)
        {
            // An invalid value is not saved; the alert is shown and focus goes back to the entry,
            // so the user stays on the field.
            if (_numberValidationBehaviour.IsValid())
            {
                _numberValidationBehaviour.CheckTextChanged();
                await ViewModel.PersistDraftSubmission(_numberField);
            }
            else
            {
                await _numberValidationBehaviour.AlertNotValid();
                TextEntry.Focus();
            }
        }

        private void OnTextEntryCompleted(object sender, EventArgs e)
        {
            // Pressing return moves to the next control only when the text is valid; otherwise
            // focus stays where it is.
            if (_numberValidationBehaviour.IsValid())
            {
                MoveToNextControl();
            }
        }

        public override bool SetValueFromCloneIfExists()
        {
            if (base.SetValueFromCloneIfExists())
            {
                if (_numberField.HasValue)
                {
                    _numberValidationBehaviour.TextChanged -= Behavior_TextChanged;
                    // The format drops trailing zeros and keeps up to five decimals: 12.50 becomes
                    // "12.5" and 3 becomes "3".
                    TextEntry.Text = _numberField.Value.Value.ToString("0.#####");
                    _numberValidationBehaviour.TextChanged += Behavior_TextChanged;
                }
                return true;
            }
            return false;
        }

        public override async Task ClearValue(bool forceIfReadonly = false)
        {
            // The field is cleared only when it is editable, or when forced, and only when it
            // holds a value.
            if ((!ReadOnly || forceIfReadonly) && _numberField.HasValue)
            {
                _numberField.Value = null;
                if (TextEntry != null)
                {
                    _numberValidationBehaviour.TextChanged -= Behavior_TextChanged;
                    // The handler and the behavior are both detached while the text is blanked,
                    // then added back.
                    TextEntry.Behaviors.Remove(_numberValidationBehaviour);
                    TextEntry.Text = "";
                    _numberValidationBehaviour.TextChanged += Behavior_TextChanged;
                    TextEntry.Behaviors.Add(_numberValidationBehaviour);
                }
                await ViewModel.PersistDraftSubmission(_numberField);
            }
        }

        public override Task<bool> UnfocusControl(BaseFieldControl source)
        {
            TextEntry?.Unfocus();
            // Read-only controls always report true. Editable ones report whether the entry's
            // first behavior is a valid NumberValidationBehavior; if none is found, the result is
            // false.
            return Task.FromResult(!ReadOnly ? (TextEntry?.Behaviors?.FirstOrDefault() as NumberValidationBehavior)?.IsValid() == true : true);
        }

        private async void Behavior_TextChanged(object? sender, TextChangedEventArgs e)
        {
            decimal.TryParse(e.OldTextValue, out decimal _);
            // Text that does not parse, such as "" or "abc", gives null; "4.2" gives 4.2.
            decimal? newValue = decimal.TryParse(e.NewTextValue, out decimal newNumberValue) ? newNumberValue : null;
            if (await IsUpdateAllowed(newValue))
            {
                _numberField.Value = newValue;
                OnFieldValueChanged(new(_numberField.DataCollectorField.DataCollectorFieldReferenceID, _numberField));
            }
            else
            {
                (sender as NumberValidationBehavior).TextChanged -= Behavior_TextChanged;
                // When the update is rejected, the old text is put back with the handler detached,
                // so the restore does not run this method again.
                TextEntry.Text = e.OldTextValue;
                (sender as NumberValidationBehavior).TextChanged += Behavior_TextChanged;
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            // In read-only mode the entry was never created, so there is nothing to unhook.
            if (TextEntry != null)
            {
                TextEntry.Unfocused -= OnTextEntryUnfocused;
                TextEntry.Completed -= OnTextEntryCompleted;
                TextEntry.Dispose();
            }
            if (_numberValidationBehaviour != null)
            {
                _numberValidationBehaviour.TextChanged -= Behavior_TextChanged;
            }
            Children.Clear();
        }
    }
}
