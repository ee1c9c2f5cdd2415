/*
 * Attaches to an Entry to check numeric input against optional bounds and an exact decimal-place
 * count, and to report edits made since the entry gained focus. OnAttachedTo caps the entry's
 * MaxLength and hooks Focused, which records the text at focus. Callers then use CheckTextChanged
 * to raise TextChanged when the text differs, IsValid to test the current text, and AlertNotValid
 * to show a localized message for the rule. IsValid must run before AlertNotValid for the
 * decimal-place message to appear, because it sets the flag that AlertNotValid reads and clears.
 */
using MitaNex.Mobile.Resources.Translations;


namespace MitaNex.Mobile.Behaviors
{
    public class NumberValidationBehavior : Behavior<Entry>
    {
        /// <summary>
        /// Static, so every instance shares it; the parameterised constructor sets it to true and
        /// nothing here sets it back.
        /// </summary>
        public static bool PerformValidation = false;

        private int DecimalPlaces { get; set; }
        private int MaxLength { get; set; }
        private decimal? MinValue { get; set; }
        private decimal? MaxValue { get; set; }
        /// <summary>
        /// When set and non-zero, the number must have exactly this many digits after the decimal
        /// point.
        /// </summary>
        private int? SetDecimalPlaces { get; set; }

        private Entry? _attachedTo;
        public event EventHandler<TextChangedEventArgs>? TextChanged;

        /// <summary>
        /// Time of the last alert shown, used to suppress repeat alerts within one second.
        /// </summary>
        private DateTime? _lastAlertShown = null;
        private string _textValueOnFocus;
        /// <summary>
        /// Set by IsValidDecimalPlaces, then read and cleared by AlertNotValid.
        /// </summary>
        private bool _decmialPlaceError;

        public NumberValidationBehavior() { }
        public NumberValidationBehavior(int maxlength, int decimalPlaces, decimal? minValue, decimal? maxValue, int? setDecimalPlaces = null)
        {
            DecimalPlaces = decimalPlaces;
            MaxLength = maxlength;
            MinValue = minValue;
            MaxValue = maxValue;
            PerformValidation = true;
            SetDecimalPlaces = setDecimalPlaces;
        }

        public bool IsValid()
        {
            // With no bounds and no decimal rule, any text passes.
            if (MinValue != null || MaxValue != null || SetDecimalPlaces != null)
            {
                // Text that does not parse as a decimal, including empty text, falls through to
                // the final return and counts as valid; parsing uses the current culture.
                if (decimal.TryParse(_attachedTo.Text, out decimal value))
                {
                    // Both bounds are inclusive, so a value equal to MinValue or MaxValue passes.
                    if ((MinValue != null && value < MinValue.Value) || (MaxValue != null && value > MaxValue.Value))
                    {
                        return false;
                    }
                    else if (SetDecimalPlaces != null)
                    {
                        // The decimal-place rule is only checked once the value is inside the
                        // bounds.
                        return IsValidDecimalPlaces(value);
                    }
                    return true;
                }
            }
            else return true;
            return true;
        }

        private bool IsValidDecimalPlaces(decimal value)
        {
            var isValid = true;
            // A SetDecimalPlaces of zero disables the check.
            if (SetDecimalPlaces != null && SetDecimalPlaces != 0)
            {
                // Invariant culture keeps the separator as '.', and decimal keeps trailing zeros,
                // so parsing "1.50" gives "1.50" here.
                string strValue = value.ToString(CultureInfo.InvariantCulture);
                // With SetDecimalPlaces 2, "1.50" passes, while "3" (no point) and "1.5" (one
                // digit) fail.
                if (!(strValue.Contains('.') && strValue.Split('.')[1].Length == SetDecimalPlaces))
                {
                    isValid = false;
                }
            }
            _decmialPlaceError = !isValid;
            return isValid;
        }

        protected override void OnAttachedTo(Entry entry)
        {
            _attachedTo = entry;
            entry.Focused += OnEntryFocused;
            // The entry cannot accept more characters than MaxLength.
            entry.MaxLength = MaxLength;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.Focused -= OnEntryFocused;
            // On detach, MaxLength is set back to int.MaxValue, which in effect removes the limit.
            entry.MaxLength = int.MaxValue;
            base.OnDetachingFrom(entry);
            _attachedTo = null;
        }

        private void OnEntryFocused(object? sender, FocusEventArgs e)
        {
            // This snapshot becomes the old value that CheckTextChanged reports.
            _textValueOnFocus = _attachedTo.Text;
        }

        public void CheckTextChanged()
        {
            if (_textValueOnFocus != _attachedTo.Text)
            {
                // The old value is the text at focus, not the text before the last keystroke.
                TextChanged?.Invoke(this, new TextChangedEventArgs(_textValueOnFocus, _attachedTo.Text));
            }
        }

        public async Task AlertNotValid()
        {
            if (_lastAlertShown != null)
            {
                // An early return leaves _decmialPlaceError set, so the decimal message still
                // appears on the next alert.
                if ((DateTime.Now.Subtract(_lastAlertShown.Value).TotalSeconds < 1))
                {
                    return;
                }
            }
            _lastAlertShown = DateTime.Now;
            string message = "";
            if (MinValue != null && MaxValue != null)
            {
                // When the bounds are equal, the message asks for one exact value.
                if (MinValue == MaxValue)
                {
                    message = string.Format(AppResources.DataEntry_Equal, MinValue.Value);
                }
                else
                {
                    message = string.Format(AppResources.DataEntry_Between, MinValue.Value, MaxValue.Value);
                }
            }
            else if (MinValue != null)
            {
                message = string.Format(AppResources.DataEntry_GreaterThan, MinValue.Value);
            }
            else if (MaxValue != null)
            {
                message = string.Format(AppResources.DataEntry_LessThan, MaxValue.Value);
            }
            if (_decmialPlaceError)
            {
                // A decimal-place error replaces any range message.
                message = string.Format(AppResources.DataEntry_TooFewDecimalPlaces, SetDecimalPlaces.Value);
                _decmialPlaceError = false;
            }
            // With no bounds and no decimal error, nothing is shown.
            if (!String.IsNullOrEmpty(message))
            {
                await Application.Current.MainPage.DisplayAlert(Resources.Translations.AppResources.Alert, message, AppResources.OK);
            }
        }
    }
}
