/*
 * Holds a date-calculation field whose value stays as raw text until
 * DateCalculationHelper.CalculateFormulaValue turns it into display text. A value is loaded
 * unparsed from submission text and changed through a Value setter that marks the field dirty and
 * notifies "Instance" and "Value". Setting CalculationComplete to false discards the text without
 * notifying. The field is never mandatory and never filled from a clone, and its weekend and
 * first-day exclusion flags are read straight from the field definition. Clone yields an empty
 * field sharing the rule collection, while DeepClone copies the text, the completion flag and each
 * rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Models.Database;

namespace MitaNex.Mobile.Models.Domain.Forms
{
    [Serializable]
    public class DateCalculationField : Field
    {
        /// <summary>
        /// Raw text; both null and an empty string mean no value for HasValue.
        /// </summary>
        private string _value { get; set; }
        private bool _calculationComplete;

        public DateCalculationField(DataCollectorField dataCollectorField, IEnumerable<DataCollectorFieldDateCalculationRule> dateCalculationRules, string dataCollectorSubmissionReferenceID, string sectionInstanceID)
           : base(dataCollectorField, dataCollectorSubmissionReferenceID, sectionInstanceID)
        {
            DateCalculationRules = dateCalculationRules;
        }

        public DateCalculationField(DataCollectorField dataCollectorField, IEnumerable<DataCollectorFieldDateCalculationRule> dateCalculationRules, DataCollectorSubmissionField dataCollectorSubmissionField)
            : base(dataCollectorField, dataCollectorSubmissionField)
        {
            DateCalculationRules = dateCalculationRules;

            // Stored exactly as submitted, with no parsing, so malformed text is only noticed when
            // the helper formats it.
            if (!string.IsNullOrEmpty(dataCollectorSubmissionField.SubmissionValue))
                _value = dataCollectorSubmissionField.SubmissionValue;
        }

        public DateCalculationField(DateCalculationField field)
            : base(field)
        {
            _value = field._value;
            _calculationComplete = field._calculationComplete;
            // Each rule is rebuilt as a new object so the copy's rules are independent; a null
            // list stays null.
            DateCalculationRules = field.DateCalculationRules?.Select(c => new DataCollectorFieldDateCalculationRule
            {
                UniqueKey = c.UniqueKey,
                DataCollectorFieldReferenceID = c.DataCollectorFieldReferenceID,
                SortOrder = c.SortOrder,
                SourceFieldReferenceId = c.SourceFieldReferenceId,
                IsToday = c.IsToday,
                Operator = c.Operator,
            }).ToList();
        }

        public IEnumerable<DataCollectorFieldDateCalculationRule> DateCalculationRules { get; set; }

        /// <summary>
        /// Read from the definition on every access rather than stored, so they follow any change
        /// to DataCollectorField.
        /// </summary>
        public bool DateCalculationExcludeWeekends => DataCollectorField.DateCalculationExcludeWeekends;
        public bool DateCalculationExcludeFirstDay => DataCollectorField.DateCalculationExcludeFirstDay;

        public override Field Clone(string sectionInstanceID, bool copyValue)
        {
            // copyValue is ignored, the new field has no value and is not complete, and the rule
            // collection is shared with this field.
            return new DateCalculationField(
                DataCollectorField,
                DateCalculationRules,
                DataCollectorSubmissionField.DataCollectorSubmissionLocalReferenceID,
                sectionInstanceID);
        }

        public override bool SetValueFromCloneIfExists()
        {
            return false;
        }

        /// <summary>
        /// The value is trimmed before formatting, and a null value reaches the helper as null.
        /// </summary>
        public override string TextValueForSummary => DateCalculationHelper.CalculateFormulaValue(Value?.Trim());

        public bool CalculationComplete
        {
            get
            {
                return _calculationComplete;
            }
            set
            {
                _calculationComplete = value;

                // Writes null straight to the backing field, so unlike ClearValue it sets no dirty
                // flag and raises no notification.
                if (!value)
                    _value = null;
            }
        }

        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                // Compares strings by ordinal content, and null differs from "", so ClearValue on
                // a null value still marks the field dirty and notifies.
                if (_value != value)
                {
                    _value = value;
                    IsDirty = true;
                    OnPropertyChanged(nameof(Instance));
                    OnPropertyChanged(nameof(Value));
                }
            }
        }

        public override string NewSubmissionValue()
        {
            // May return null or an empty string when no value is present.
            return Value;
        }

        public override bool HasValue
        {
            get
            {
                return !string.IsNullOrEmpty(_value);
            }
        }

        public override void ClearValue()
        {
            // Clears to an empty string rather than null; HasValue treats both the same.
            Value = string.Empty;
        }

        public override void SetValue(object value)
        {
            // Convert.ToString turns null into an empty string and any other object into its text
            // form.
            this.Value = Convert.ToString(value);
        }

        public override bool IsMandatory
        {
            get
            {
                return false;
            }
        }

        public override System.Threading.Tasks.Task<Controls.DataCollector.BaseFieldControl> CreateControl(ViewModels.DataCollectorSubmissionViewModel viewModel, bool readOnly, Action<string, string> openToolTipPDFAction)
        {
            return System.Threading.Tasks.Task.FromResult<Controls.DataCollector.BaseFieldControl>(new Controls.DataCollector.DateCalculationFieldControl(this, viewModel, readOnly, openToolTipPDFAction));
        }

        public override void SetValueFromField(Field field)
        {
            // The exact type must match; any other field leaves the value unchanged.
            if (field.GetType() == typeof(DateCalculationField))
            {
                Value = ((DateCalculationField)field).Value;
            }
        }

        public override Field DeepClone()
        {
            return new DateCalculationField(this);
        }
    }
}
