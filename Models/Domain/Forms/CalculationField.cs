/*
 * Holds a numeric field value that comes from calculation rules rather than user entry. A value is
 * loaded from stored submission text through Convert.ToDecimal and changed through the Value
 * setter, which marks the field dirty and raises change notifications for both "Instance" and
 * "Value". NewSubmissionValue turns it back into text. Setting CalculationComplete to false throws
 * the number away. The field is never mandatory and never takes a value from a clone, and Clone
 * yields an empty field sharing the same rules, while DeepClone copies the value, the flag and
 * each rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using MitaNex.Mobile.Converters;
using MitaNex.Mobile.Models.Database;

namespace MitaNex.Mobile.Models.Domain.Forms
{
    [Serializable]
    public class CalculationField : Field, Interfaces.Fields.INumericField
    {
        /// <summary>
        /// Backing store for Value; null means no result, which HasValue and TextValueForSummary
        /// treat as empty.
        /// </summary>
        private decimal? _value { get; set; }
        /// <summary>
        /// Copied by DeepClone but not by Clone, so a cloned field always starts incomplete.
        /// </summary>
        private bool _calculationComplete;

        public CalculationField(DataCollectorField dataCollectorField, IEnumerable<DataCollectorFieldCalculationRule> calculationRules, string dataCollectorSubmissionReferenceID, string sectionInstanceID)
           : base(dataCollectorField, dataCollectorSubmissionReferenceID, sectionInstanceID)
        {
            CalculationRules = calculationRules;
        }

        public CalculationField(DataCollectorField dataCollectorField, IEnumerable<DataCollectorFieldCalculationRule> calculationRules, DataCollectorSubmissionField dataCollectorSubmissionField)
            : base(dataCollectorField, dataCollectorSubmissionField)
        {
            CalculationRules = calculationRules;

            // Only non-empty submission text is parsed; Convert.ToDecimal reads it with the
            // current culture and throws if the text is not a number.
            if (!string.IsNullOrEmpty(dataCollectorSubmissionField.SubmissionValue))
                _value = Convert.ToDecimal(dataCollectorSubmissionField.SubmissionValue);
        }

        public CalculationField(CalculationField field)
            : base(field)
        {
            _value = field._value;
            _calculationComplete = field._calculationComplete;
            // Each rule is rebuilt as a new object so edits to the copy's rules do not reach the
            // original; a null rule list stays null.
            CalculationRules = field.CalculationRules?.Select(c => new DataCollectorFieldCalculationRule
            {
                UniqueKey = c.UniqueKey,
                DataCollectorFieldReferenceID = c.DataCollectorFieldReferenceID,
                SortOrder = c.SortOrder,
                SourceFieldReferenceId = c.SourceFieldReferenceId,
                AggregateFunction = c.AggregateFunction,
                FixedValue = c.FixedValue,
                Operator = c.Operator
            }).ToList();
        }

        public IEnumerable<DataCollectorFieldCalculationRule> CalculationRules { get; set; }
        public bool ConvertToHoursAndMinutes => DataCollectorField.CalculationConvertToTime;

        public override Field Clone(string sectionInstanceID, bool copyValue)
        {
            // copyValue is ignored and the new field gets no value or completion flag, while the
            // rule collection itself is shared with this field, not copied.
            return new CalculationField(DataCollectorField, CalculationRules, DataCollectorSubmissionField.DataCollectorSubmissionLocalReferenceID, sectionInstanceID);
        }

        public override bool SetValueFromCloneIfExists()
        {
            return false;
        }

        public override string TextValueForSummary
        {
            get
            {
                if (!HasValue)
                    return string.Empty;

                // With time conversion on, the number goes through DecimalToTimeConverter using
                // the invariant culture and the converter's result is turned into a string.
                if (ConvertToHoursAndMinutes)
                    return Convert.ToString(new DecimalToTimeConverter().Convert(Value.Value, typeof(string), null, System.Globalization.CultureInfo.InvariantCulture));

                // "0.##" keeps at most two decimals and drops trailing zeros, so 7.50 shows as
                // "7.5" and 3 as "3".
                return Value.Value.ToString("0.##");
            }
        }

        public bool CalculationComplete
        {
            get
            {
                return _calculationComplete;
            }
            set
            {
                _calculationComplete = value;

                // Only false clears the value, and it writes the backing field directly, so
                // IsDirty is not set and no change notification is raised.
                if (!value)
                    _value = null;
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
                // Nullable Equals treats null and null as equal and compares decimals by value, so
                // clearing an empty field or setting 1.00 over 1.0 raises nothing.
                if (!_value.Equals(value))
                {
                    _value = value;
                    IsDirty = true;
                    OnPropertyChanged("Instance");
                    OnPropertyChanged("Value");
                }
            }
        }

        public override string NewSubmissionValue()
        {
            // A null Value yields an empty string.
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
            // Only null or a boxed decimal is accepted; a boxed int or any other type throws
            // InvalidCastException.
            this.Value = (decimal?)value;
        }

        public override bool IsValid
        {
            get
            {
                return base.IsValid;
            }
        }

        public override bool IsMandatory
        {
            get
            {
                // Reports not mandatory whatever the field definition says.
                return false; 
            }
        }

        public override Task<Controls.DataCollector.BaseFieldControl> CreateControl(ViewModels.DataCollectorSubmissionViewModel viewModel, bool readOnly, Action<string, string> openToolTipPDFAction)
        {
            return Task.FromResult<Controls.DataCollector.BaseFieldControl>(new Controls.DataCollector.CalculationFieldControl(this, viewModel, readOnly, openToolTipPDFAction));
        }

        public override void SetValueFromField(Field field)
        {
            // The exact type must match, so a subclass instance or any other field type leaves the
            // value unchanged.
            if (field.GetType() == typeof(CalculationField))
            {
                Value = ((CalculationField)field).Value;
            }
        }

        public override Field DeepClone()
        {
            return new CalculationField(this);
        }
    }
}
