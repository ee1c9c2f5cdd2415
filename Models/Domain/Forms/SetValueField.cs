/*
 * Models a form field whose value is at most one SelectOption, kept as serialised option text on
 * the submission field. The constructors cover a blank field, a field loaded from a stored
 * submission, and a deep copy. When loading, the stored option is matched against the current
 * option list. The Value setter compares by ReferenceID, marks the field dirty and raises change
 * notifications. UpdateDataCollectorSubmissionField writes the serialised value back only when the
 * field is dirty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MitaNex.Mobile.Controls.DataCollector;
using MitaNex.Mobile.Helpers;
using MitaNex.Mobile.Interfaces.Fields;
using MitaNex.Mobile.Models.Database;
using MitaNex.Mobile.ViewModels;
using CommunityToolkit.Mvvm.ComponentModel;

namespace MitaNex.Mobile.Models.Domain.Forms
{
    [Serializable]
    public class SetValueField : Field, ISelectField
    {
        public SetValueField(DataCollectorField dataCollectorField,
            string dataCollectorSubmissionReferenceID,
            string sectionInstanceID,
            List<SelectOption> options)
            : base(dataCollectorField, dataCollectorSubmissionReferenceID, sectionInstanceID)
        {
            Options = options;
            _value = null;
        }
        
        public SetValueField(DataCollectorField dataCollectorField,
            DataCollectorSubmissionField dataCollectorSubmissionField,
            List<SelectOption> options)
            : base(dataCollectorField, dataCollectorSubmissionField)
        {
            Options = options;
            _value = OptionHelper
                .GetSelectOptions(dataCollectorSubmissionField.SubmissionValue)
                .FirstOrDefault();
            
            // Reconciliation only runs when the stored option's ReferenceID is missing from the
            // current options.
            if (_value is not null && options
                    .Select(s => s.ReferenceID)
                    .ToList()
                    .Contains(_value.ReferenceID) is false)
            {
                // A stored option whose ID changed is matched by Title instead.
                var setValueOption = Options
                    .Where(o => o.Title == _value.Title)
                    .FirstOrDefault();
                
                if (setValueOption is null)
                {
                    // The stored option has no ID or title match, so it is flagged deprecated and
                    // put first in the list. Options refers to this same list, so the selection
                    // can still be shown.
                    _value.IsDeprecated = true;
                    options.Insert(0, _value);
                }
                else
                {
                    // The matching option takes the stored ID so that the list and Value agree.
                    // For example, stored {ID "A", Title "Red"} and current {ID "B", Title "Red"}
                    // leave the current option with ID "A".
                    setValueOption.ReferenceID = _value.ReferenceID;
                }
            }
        }
        
        public SetValueField(SetValueField field)
            : base(field)
        {
            // Value and each option are copied, so edits to the copy do not reach the source
            // field.
            _value = field._value == null ? null : new SelectOption(field._value);
            Options = field.Options?.Select(c => new SelectOption(c)).ToList();
        }

        public override Field Clone(string sectionInstanceID, bool copyValue)
        {
            // The new field gets a new list holding the same option objects and starts with no
            // value; copyValue is ignored.
            var newField = new SetValueField(DataCollectorField, DataCollectorSubmissionField.DataCollectorSubmissionLocalReferenceID, sectionInstanceID, Options.ToList());
            return newField;
        }

        public override bool SetValueFromCloneIfExists()
        {
            return false;
        }

        #region ISelectField

        /// <summary>
        /// Reads the persisted SubmissionValue rather than Value, so an unsaved selection appears
        /// here only after UpdateDataCollectorSubmissionField has run.
        /// </summary>
        public override string TextValue => OptionHelper.GetSelectedOptionText(DataCollectorSubmissionField.SubmissionValue);

        public override string TextValueForEmail => OptionHelper.GetSelectedOptionText(DataCollectorSubmissionField.SubmissionValue);

        public override string TextValueForSummary => HasValue ? Value.Title : string.Empty;


        public IList<SelectOption> Options { get; set; }

        private SelectOption _value { get; set; }
        
        public SelectOption Value
        {
            get
            {
                return _value;
            }

            set
            {
                // Equality is by ReferenceID, so an option with the same ID but a different title
                // is ignored, and null to null is a no-op.
                if (_value?.ReferenceID != value?.ReferenceID)
                {
                    _value = value;
                    IsDirty = true;
                    OnPropertyChanged(nameof(Instance));
                    OnPropertyChanged(nameof(Value));
                }
            }
        }

        public bool HasSelectedOption(string[] optionText)
        {
            if (optionText == null)
            {
                return false;
            }
            
            // Matches if any given title equals the selected title; with no selection, it matches
            // only a null entry.
            return optionText.Contains(Value?.Title);
        }

        public bool HasAllOptionsSelected(string[] optionText)
        {
            if (optionText == null)
            {
                return true;
            }

            // A null or empty array gives true. Otherwise every entry must equal the single
            // selected title, so ["Red","Red"] can pass but ["Red","Blue"] cannot.
            return optionText.All(o => Value?.Title == o);
        }

        public bool HasSameOptionsSelected(string[] optionText)
        {
            // True only for exactly one title that is selected.
            return optionText?.Length == 1 && HasAllOptionsSelected(optionText);
        }

        #endregion
        
        #region BaseField

        public override void UpdateDataCollectorSubmissionField()
        {
            if (IsDirty)
            {
                // A loaded, untouched field keeps its original stored string.
                DataCollectorSubmissionField.SubmissionValue = NewSubmissionValue();
            }

            DataCollectorSubmissionField.SectionInstanceID = SectionInstanceID?.ToString();
        }

        /// <summary>
        /// Gives null with no selection, otherwise a one-element serialised option list.
        /// </summary>
        public override string NewSubmissionValue()
        {
            string retVal = null;

            if (Value != null)
            {
                retVal = OptionHelper.SerialiseOptions(new List<SelectOption> { Value });
            }

            return retVal;
        }

        public override bool HasValue => _value != null;

        public override void ClearValue()
        {
            Value = null;
        }

        public override void SetValue(object value)
        {
            Value = value as SelectOption;
        }

        public override bool IsMandatory => false;

        public override Task<BaseFieldControl> CreateControl(DataCollectorSubmissionViewModel viewModel, bool readOnly,
            Action<string, string> openToolTipPDFAction = null)
        {
            return Task.FromResult<BaseFieldControl>(new SetValueFieldControl
                (this, viewModel, readOnly, openToolTipPDFAction));
        }

        public override void SetValueFromField(Field field)
        {
            // Only exact SetValueField instances are accepted; the other field's option object is
            // assigned as is, not copied.
            if (field.GetType() == typeof(SetValueField))
            {
                this.Value = ((SetValueField)field).Value;
            }
        }

        /// <summary>
        /// Unlike Clone, this keeps the value and options through the copy constructor.
        /// </summary>
        public override Field DeepClone()
        {
            return new SetValueField(this);
        }

        #endregion
    }
}
