/*
 * Edits a text field's value. In editable mode, a value label and a hidden entry share one grid
 * cell, and their visibility decides which one shows. A tap either offers to open the text as a
 * URI in the browser or swaps to the entry and focuses it. Each change the behaviour reports is
 * written to the field if IsUpdateAllowed accepts it. When the entry loses focus, the text is
 * validated and the label comes back. The text is compared with what it was on focus and reverted
 * if refused, and the draft is persisted. In read-only mode only a label with the initial text is
 * built, with no entry, bindings or tap handling.
 */
using MitaNex.Mobile.Behaviors;
using MitaNex.Mobile.CustomEventArgs;
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Models.Domain.Forms;
using MitaNex.Mobile.Resources.Translations;
using MitaNex.Mobile.ViewModels;
using System.ComponentModel;
using System.Windows.Input;

namespace MitaNex.Mobile.Controls.DataCollector;

public class TextFieldControl : BaseFieldControl
{
    #region Fields

    private TextField _textField;
    /// <summary>
    /// The entry's text at the moment it gained focus; the unfocus handler compares against it to
    /// detect a change and to revert a refused one.
    /// </summary>
    private string _textValueOnFocus;
    private TextValidationBehavior _textValidationBehaviour;
    private Label _valueLabel;
    #endregion

    #region Properties

    public NoPaddingEntry TextEntry { get; private set; }

    #endregion

    #region Construction

    public TextFieldControl(TextField textField, DataCollectorSubmissionViewModel viewModel, bool readOnly, Action<string, string> openToolTipPDFAction)
        : base(textField, viewModel, readOnly, openToolTipPDFAction)
    {
        _textField = textField;

        Grid layout;
        View[] views;
        TapGestureRecognizer[] tagGestureRecognisers;

        if (!ReadOnly)
        {
            // Both limits are null when the field has no Validation.
            _textValidationBehaviour = new TextValidationBehavior(textField.Validation?.MinLength, textField.Validation?.MaxLength);

            TextEntry = new NoPaddingEntry
            {
                Keyboard = Keyboard.Chat,
                Behaviors = { _textValidationBehaviour },
                HorizontalOptions = LayoutOptions.Fill,
                IsVisible = false,
                Style = Application.Current.Resources["FormFieldRowInputText"] as Style
            };

            // TextEntry_Focused is a factory, so each call returns a new delegate.
            TextEntry.Focused += TextEntry_Focused();
            TextEntry.Unfocused += TextEntry_Unfocused;
            _textValidationBehaviour.TextChanged += Behavior_TextChanged;


            _valueLabel = new Label
            {
                LineBreakMode = LineBreakMode.WordWrap,
                Style = Application.Current.Resources[ValueLabelStyleName] as Style
            };

            layout = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            // The value label, the entry and _minSizer all occupy row 1, column 0; toggling
            // IsVisible between label and entry switches between viewing and editing.
            layout.Add(CreateFieldLabel(textField.FieldName, textField.IsMandatory), 0, 0);
            layout.Add(CreateValueView(_valueLabel), 0, 1);
            layout.Add(CreateValueView(TextEntry), 0, 1);
            layout.Add(_minSizer, 0, 1);

            views = new View[] { layout };

            tagGestureRecognisers = new TapGestureRecognizer[]
            {
                new TapGestureRecognizer
                {
                    Command = new Command(async () =>
                    {
                        // If other controls cannot be unfocused, the tap may still open a URI but
                        // never switches to editing.
                        if (await UnfocusAllEntryControls())
                        {
                            try
                            {
                                // Text that parses as an absolute URI asks the user first;
                                // answering no, or text such as a plain word that fails TryCreate,
                                // switches to the entry instead.
                                if (Uri.TryCreate(_valueLabel.Text, UriKind.Absolute, out Uri uri) && await DisplayAlert(AppResources.Alert, string.Format(AppResources.OpenUri, uri), AppResources.Yes, AppResources.No))
                                {
                                    await Browser.Default.OpenAsync(uri);
                                }
                                else
                                {
                                    _valueLabel.IsVisible = false;
                                    TextEntry.IsVisible = true;
                                    TextEntry.Focus();
                                }
                            }
                            catch (Exception ex)
                            {
                                Logging.LogException(ex);
                            }
                        }
                        else
                        {
                            if (Uri.TryCreate(_valueLabel.Text, UriKind.Absolute, out Uri uri) && await DisplayAlert(AppResources.Alert, string.Format(AppResources.OpenUri, uri), AppResources.Yes, AppResources.No))
                            {
                                await Browser.Default.OpenAsync(uri);
                            }
                        }
                    })
                }
            };


            ConstructField(views, tagGestureRecognisers, textField);

            // Both the entry and the label bind to Value, so whatever the entry writes through the
            // binding shows in the label when editing ends.
            this.TextEntry.SetBinding(NoPaddingEntry.TextProperty, nameof(TextField.Value));
            this._valueLabel.SetBinding(Label.TextProperty, nameof(TextField.Value));
            TextEntry.Completed += OnTextEntryCompleted;
        }
        else
        {
            _valueLabel = new Label
            {
                LineBreakMode = LineBreakMode.WordWrap,
                Style = Application.Current.Resources[ValueLabelStyleName] as Style,
                Text = textField.Value
            };

            layout = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            layout.Add(CreateFieldLabel(textField.FieldName, textField.IsMandatory), 0, 0);
            layout.Add(CreateValueView(_valueLabel), 0, 1);
            layout.Add(_minSizer, 0, 1);

            StackLayout stackLayout = new StackLayout { layout };
            ConstructField(stackLayout, textField);
        }
    }

    private EventHandler<FocusEventArgs> TextEntry_Focused()
    {
        return async (object sender, FocusEventArgs e) =>
        {
            // When other controls cannot be unfocused, this entry drops focus at once; the unfocus
            // handler is detached meanwhile so the forced unfocus does not validate, compare or
            // persist.
            if (await UnfocusAllEntryControls())
            {
                _textValueOnFocus = this.TextEntry.Text;
            }
            else
            {
                TextEntry.Unfocused -= TextEntry_Unfocused;
                TextEntry.Unfocus();
                TextEntry.Unfocused += TextEntry_Unfocused;
            }
        };
    }

    private void OnTextEntryCompleted(object? sender, EventArgs e)
    {
        // Pressing return moves on only when the text is valid; invalid text keeps the user in
        // place.
        if (_textValidationBehaviour.IsValid())
        {
            MoveToNextControl();
        }
    }

    private async void TextEntry_Unfocused(object? sender, FocusEventArgs e)
    {
        if (_textValidationBehaviour.IsValid())
        {
            _valueLabel.IsVisible = true;
            TextEntry.IsVisible = false;

            // Only a changed text is checked with IsUpdateAllowed, but valid text is persisted
            // even when unchanged.
            if (_textValueOnFocus != this.TextEntry.Text)
            {
                if (await IsUpdateAllowed(TextEntry.Text))
                {
                    OnFieldValueChanged(new FieldValueChangedEventArgs(_textField.DataCollectorField.DataCollectorFieldReferenceID, _textField));
                }
                else
                {
                    TextEntry.Text = _textValueOnFocus;
                }
            }

            await ViewModel.PersistDraftSubmission(_textField);
        }
        else
        {
            // Invalid text triggers an alert, refocuses the control and re-runs the behaviour's
            // text check, leaving the entry visible.
            await _textValidationBehaviour.AlertNotValid();
            this.Focus();
            _textValidationBehaviour.CheckTextChanged();
        }
    }

    #endregion

    public override async Task ClearValue(bool forceIfReadonly = false)
    {
        if ((!ReadOnly || forceIfReadonly) && _textField.HasValue)
        {
            _textField.Value = null;
            if (TextEntry is not null)
            {
                // The handler is unsubscribed and the behaviour detached while the text is
                // emptied, so clearing is not reported back through Behavior_TextChanged; both are
                // reattached afterwards.
                _textValidationBehaviour.TextChanged -= Behavior_TextChanged;
                TextEntry.Behaviors.Remove(_textValidationBehaviour);
                TextEntry.Text = string.Empty;
                _textValidationBehaviour.TextChanged += Behavior_TextChanged;
                TextEntry.Behaviors.Add(_textValidationBehaviour);
            }

            await ViewModel.PersistDraftSubmission(_textField);
        }
    }

    public override Task<bool> UnfocusControl(BaseFieldControl source)
    {
        if (this != source)
        {
            TextEntry?.Unfocus();
            // When asked by another control: a read-only control reports true. An editable one
            // reports the validity of its first behaviour if that is a TextValidationBehavior, and
            // true otherwise.
            return Task.FromResult(!ReadOnly ? TextEntry?.Behaviors?.FirstOrDefault() is TextValidationBehavior textValidationBehaviour ? textValidationBehaviour.IsValid() : true : true);
        }

        // The control that started the request is not unfocused and always reports true.
        return Task.FromResult(true);
    }

    /// <summary>
    /// Editar el texto en UI tests no pasa por Entry.TextChanged por lo que no ejecuta Behavior_TextChanged y no actualiza el valor.
    /// Este método se usa para actualizar el valor con un string editado en los tests, simulando el flujo de Entry.Completed y Enrty.Unfocused.
    /// </summary>
    /// <param name="value"></param>
    public void SetTextValue_ForTESTS(string value)
    {
        // Setting _textValueOnFocus first means any differing value counts as a change when the
        // unfocus handler runs.
        _textValueOnFocus = TextEntry.Text;
        TextEntry.Text = value;
        TextEntry_Unfocused(TextEntry, new FocusEventArgs(TextEntry, false));
    }

    private async void Behavior_TextChanged(object? sender, TextChangedEventArgs e)
    {
        // An allowed text goes straight into Value and raises the change event. A refused one
        // restores the old text with the handler detached, so that restore does not run this check
        // again.
        if (await IsUpdateAllowed(e.NewTextValue))
        {
            _textField.Value = e.NewTextValue;
            OnFieldValueChanged(new FieldValueChangedEventArgs(_textField.DataCollectorField.DataCollectorFieldReferenceID, _textField));
        }
        else
        {
            (sender as TextValidationBehavior).TextChanged -= Behavior_TextChanged;
            TextEntry.Text = e.OldTextValue;
            (sender as TextValidationBehavior).TextChanged += Behavior_TextChanged;
        }
    }

    public override void Dispose()
    {
        base.Dispose();

        if (TextEntry != null)
        {
            TextEntry.Unfocused -= TextEntry_Unfocused;
            TextEntry.Focused -= TextEntry_Focused();
            TextEntry.Completed -= OnTextEntryCompleted;
            TextEntry.TextChanged -= Behavior_TextChanged;
            TextEntry.Dispose();
        }

        if (_textValidationBehaviour != null)
        {
            _textValidationBehaviour.TextChanged -= Behavior_TextChanged;
        }

        Children.Clear();
    }

    /// <summary>
    /// TextEntry exists only when the control was built editable, so this must not be called on a
    /// read-only control.
    /// </summary>
    internal void FocusControl()
    {
        _valueLabel.IsVisible = false;
        TextEntry.IsVisible = true;
        TextEntry.Focus();
    }
}
