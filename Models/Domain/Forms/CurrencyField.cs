/*
 * Holds an optional decimal amount for a form field and checks it against an optional minimum and
 * maximum. A value comes from stored submission text, from the Value setter (which marks the field
 * dirty and notifies "Value" only), or from a pending cloned value. Clone creates an empty field
 * and, when the definition is copyable and copyValue is true, parks the current value in
 * _clonedValue. SetValueFromCloneIfExists later moves that pending value into Value once, and only
 * if the field is still empty. DeepClone copies both the value and the pending value along with a
 * fresh validation object.
 */
using System;
using System.Threading.Tasks;
using MitaNex.Mobile.Models.Database;
using MitaNex.Mobile.Models.Database.Base;

namespace MitaNex.Mobile.Models.Domain.Forms
{
    [Serializable]
    public class CurrencyField : Field, Interfaces.Fields.INumericField
    {
        /// <summary>
        /// Pending value from Clone, moved into Value and then cleared by
        /// SetValueFromCloneIfExists.
        /// </summary>
        private decimal? _clonedValue { get; set; }
        private decimal? _value { get; set; }

        public CurrencyField(DataCollectorField dataCollectorField, DataCollectorFieldValidationBase validation, string dataCollectorSubmissionReferenceID, string sectionInstanceID)
            : base(dataCollectorField, dataCollectorSubmissionReferenceID, sectionInstanceID)
        {
            // The "as" cast leaves Validation null for any other validation type, which turns
            // range checks off.
            this.Validation = validation as DataCollectorFieldNumberValidation;
        }

        public CurrencyField(DataCollectorField dataCollectorField, DataCollectorFieldValidationBase validation, DataCollectorSubmissionField dataCollectorSubmissionField)
            : base(dataCollectorField, dataCollectorSubmissionField)
        {
            this.Validation = validation as DataCollectorFieldNumberValidation;

            // Only non-empty text is parsed; Convert.ToDecimal uses the current culture and throws
            // on text that is not a number.
            if (!string.IsNullOrEmpty(dataCollectorSubmissionField.SubmissionValue))
                _value = Convert.ToDecimal(dataCollectorSubmissionField.SubmissionValue);
        }

        public CurrencyField(CurrencyField field)
            : base(field)
        {
            _value = field._value;
            _clonedValue = field._clonedValue;
            // A new validation object is built so edits to the copy's limits do not reach the
            // original; only the listed properties are carried over.
            Validation = field.Validation != null
                ? new DataCollectorFieldNumberValidation
                {
                    MinValue = field.Validation.MinValue,
                    MaxValue = field.Validation.MaxValue,
                    SetDecimalPlaces = field.Validation.SetDecimalPlaces,
                    UniqueKey = field.Validation.UniqueKey,
                    DataCollectorFieldReferenceID = field.Validation.DataCollectorFieldReferenceID
                }
                : null;
        }

        public override Field Clone(string sectionInstanceID, bool copyValue)
        {
            var field = new CurrencyField(DataCollectorField, Validation, DataCollectorSubmissionField.DataCollectorSubmissionLocalReferenceID, sectionInstanceID);

            // Both the definition flag and copyValue must be true. The value is parked instead of
            // set, so the new field stays empty and clean until SetValueFromCloneIfExists runs.
            if (DataCollectorField.IsCopyable && copyValue)
                field._clonedValue = _value;

            return field;
        }

        public override bool SetValueFromCloneIfExists()
        {
            // An existing value wins and the pending value is kept. Once applied, the pending
            // value is cleared, so a second call returns false.
            if (!HasValue && _clonedValue != null)
            {
                Value = _clonedValue;
                _clonedValue = null;
                return true;
            }

            return false;
        }

        public override string TextValueForSummary
        {
            get
            {
                if (!HasValue)
                    return string.Empty;

                // "0.##" shows at most two decimals without trailing zeros, so 12.50 shows as
                // "12.5".
                return Value.Value.ToString("0.##");
            }
        }

        public decimal? Value
        {
            get
            {
                return _value;
            }
            set
            {
                // No change, no dirty flag, no notification; null to null and 5.0 to 5.00 count as
                // equal.
                if (!_value.Equals(value))
                {
                    _value = value;
                    IsDirty = true;
                    OnPropertyChanged("Value");
                }
            }
        }

        public DataCollectorFieldNumberValidation Validation { get; set; }

        public override string NewSubmissionValue()
        {
            return Value.ToString();
        }

        public override bool HasValue
        {
            get
            {
                return Value != null;
            }
        }

        public override void ClearValue()
        {
            Value = null;
        }

        public override void SetValue(object value)
        {
            this.Value = (decimal?)value;
        }

        public override bool IsValid
        {
            get
            {
                bool isValid = base.IsValid;

                // When both a value and validation exist, the result is the range check alone and
                // base.IsValid is not consulted. Both bounds are inclusive and a missing bound
                // always passes; with Min 10 and Max 100, the value 150 fails maxValid and 10
                // passes.
                if (HasValue && Validation != null)
                {
                    bool minValid = !Validation.MinValue.HasValue || Value >= Validation.MinValue;
                    bool maxValid = !Validation.MaxValue.HasValue || Value <= Validation.MaxValue;
                 
                    return minValid && maxValid;
                }
                
                return isValid;
            }
        }

        /// <summary>
        /// Clears only the dirty flag and leaves the value and any pending cloned value as they
        /// are.
        /// </summary>
        public void ResetFlags()
        {
            IsDirty = false;
        }

        public override Task<Controls.DataCollector.BaseFieldControl> CreateControl(ViewModels.DataCollectorSubmissionViewModel viewModel, bool readOnly, Action<string, string> openToolTipPDFAction)
        {
            return Task.FromResult<Controls.DataCollector.BaseFieldControl>(new Controls.DataCollector.CurrencyFieldControl(this, viewModel, readOnly, openToolTipPDFAction));
        }

        public override void SetValueFromField(Field field)
        {
            // The exact type must match; any other field, subclasses included, leaves the value
            // unchanged.
            if (field.GetType() == typeof(CurrencyField))
            {
                Value = ((CurrencyField)field).Value;
            }
        }

        public override Field DeepClone()
        {
            return new CurrencyField(this);
        }
    }
}
