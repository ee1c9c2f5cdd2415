/*
 * Attaches to an Entry to check text length against optional limits, reject text that is a single
 * space, and report edits made since focus. A static ActiveValidator is cleared by each
 * parameterised constructor and then claimed by the first instance whose entry gains focus.
 * IsValid applies the length limits only for that instance and returns true for every other. Focus
 * also records the current text so CheckTextChanged can raise TextChanged with it as the old
 * value. AlertNotValid shows a localized length message at most once per second.
 */
using MitaNex.Mobile.Resources.Translations;

namespace MitaNex.Mobile.Behaviors;

public class TextValidationBehavior : Behavior<Entry>
{
    /// <summary>
    /// Shared by all instances and set to null by each parameterised constructor, so only instances
    /// focused after the latest construction can claim it.
    /// </summary>
    public static TextValidationBehavior? ActiveValidator;
    public static bool PerformValidation = false;

    private int? MinLength { get; set; }
    private int? MaxLength { get; set; }

    private Entry? _attachedTo;

    public event EventHandler<TextChangedEventArgs>? TextChanged;

    private DateTime? _lastAlertShown = null;
    private string _textValueOnFocus = null;

    public TextValidationBehavior() { }

    public TextValidationBehavior(int? minLength, int? maxLength)
    {
        MinLength = minLength;
        MaxLength = maxLength;

        ActiveValidator = null;
        PerformValidation = true;
    }

    public bool IsValid()
    {
        if (this == ActiveValidator)
        {
            // Empty text passes even when MinLength is set.
            if (!string.IsNullOrEmpty(_attachedTo.Text) && (MinLength != null || MaxLength != null))
            {
                int length = _attachedTo.Text.Length;
                // Limits are inclusive: with MinLength 2 and MaxLength 5, "a" (1) and "abcdef" (6)
                // fail, and "abcde" (5) passes.
                if ((MinLength != null && length < MinLength) || (MaxLength != null && length > MaxLength))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else return true;
        }
        return true;
    }

    protected override void OnAttachedTo(Entry entry)
    {
        _attachedTo = entry;
        entry.TextChanged += OnEntryTextChanged;
        entry.Focused += OnEntryFocused;
        base.OnAttachedTo(entry);
    }

    protected override void OnDetachingFrom(Entry entry)
    {
        entry.TextChanged -= OnEntryTextChanged;
        entry.MaxLength = int.MaxValue;
        entry.Focused -= OnEntryFocused;
        base.OnDetachingFrom(entry);
        _attachedTo = null;
    }

    /// <summary>
    /// Static handler shared by every attached entry; it works on the sender, not on _attachedTo.
    /// </summary>
    private static void OnEntryTextChanged(object sender, TextChangedEventArgs args)
    {
        if (!string.IsNullOrEmpty(args.NewTextValue))
        {
            // Only text that is exactly one space is rejected and replaced with the previous text,
            // so a space typed into an empty entry is undone. " a" and "  " are accepted.
            bool isValid = args.NewTextValue != " ";
            ((Entry)sender).Text = isValid ? args.NewTextValue : args.OldTextValue;
        }
    }

    private void OnEntryFocused(object? sender, FocusEventArgs e)
    {
        _textValueOnFocus = _attachedTo.Text;
        // The first focused instance keeps the role; instances focused later do not replace it.
        if (ActiveValidator == null)
        {
            ActiveValidator = this;
        }
    }

    public void CheckTextChanged()
    {
        if (_textValueOnFocus != _attachedTo.Text)
        {
            TextChanged?.Invoke(this, new TextChangedEventArgs(_textValueOnFocus, _attachedTo.Text));
        }
    }

    public async Task AlertNotValid()
    {
        if (_lastAlertShown != null)
        {
            // A second call within one second of the last alert returns without showing anything.
            if ((DateTime.Now.Subtract(_lastAlertShown.Value).TotalSeconds < 1))
            {
                return;
            }
        }
        _lastAlertShown = DateTime.Now;

        string message = string.Empty;
        if (MinLength != null && MaxLength != null)
        {
            if (MinLength == MaxLength)
            {
                message = string.Format(AppResources.DataEntry_TextLength_Equal, MinLength.Value);
            }
            else
            {
                message = string.Format(AppResources.DataEntry_TextLength_Between, MinLength.Value, MaxLength.Value);
            }
        }
        else if (MinLength != null)
        {
            message = string.Format(AppResources.DataEntry_TextLength_GreaterThan, MinLength.Value);
        }
        else if (MaxLength != null)
        {
            message = string.Format(AppResources.DataEntry_TextLength_LessThan, MaxLength.Value);
        }
        
        // With no limits set the message stays empty and no alert is shown.
        if (!string.IsNullOrEmpty(message))
        {
            await Application.Current.MainPage.DisplayAlert(Resources.Translations.AppResources.Alert, message, AppResources.OK);
        }
    }
}
