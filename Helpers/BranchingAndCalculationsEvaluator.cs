/*
 * Decides which form sections and fields should be hidden or shown by evaluating branching rules
 * against current field values, and recomputes derived fields (calculations, set-value fields,
 * timer durations and date calculations) in place along the way. The constructor keeps the
 * sections and a filtered list of rules. Every evaluation first hides every target of section,
 * question and published-in rules, then optionally refreshes the derived fields, and then re-shows
 * the targets whose trigger rule matches. WillUpdateHidePopulatedField runs the same evaluation on
 * deep copies carrying a proposed value, to tell whether that change would hide entered data. The
 * IsMatch family turns one rule and one field into a yes/no answer.
 */
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Enums;
using MitaNex.Mobile.Extensions;
using MitaNex.Mobile.Interfaces;
using MitaNex.Mobile.Interfaces.Fields;
using MitaNex.Mobile.Models.Database;
using MitaNex.Mobile.Models.Domain.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using Convert = System.Convert;
using TimeSpan = System.TimeSpan;

namespace MitaNex.Mobile.Helpers
{
    /// <summary>
    /// Holds one form's rules and sections between calls; the public evaluation methods write
    /// computed values into the field objects of those sections.
    /// </summary>
    public class BranchingAndCalculationsEvaluator : IDisposable
    {
        /// <summary>
        /// Rules left after FilterRulesForOneToMany; never null after construction, because a null
        /// input becomes an empty list.
        /// </summary>
        List<IBranchingRule> _branchingRules;
        /// <summary>
        /// Live sections whose fields are read and, during evaluation, updated.
        /// </summary>
        List<Section> _allSections;
        /// <summary>
        /// Passed in by the caller; FilterRulesForOneToMany only drops rules when this is false and
        /// the data-collector flag is true.
        /// </summary>
        bool _isOneToManyRecord;
        /// <summary>
        /// Also controls whether GetDecimalFieldValue performs aggregation.
        /// </summary>
        bool _isOneToManyDataCollector;

        /// <summary>
        /// _allSections and both flags must be assigned before the rules are filtered, because
        /// FilterRulesForOneToMany reads them for every rule.
        /// </summary>
        public BranchingAndCalculationsEvaluator(IEnumerable<IBranchingRule> branchingRules, IEnumerable<Section> allSections, bool isOneToManyRecord, bool isOneToManyDataCollector)
        {
            _isOneToManyRecord = isOneToManyRecord;
            _isOneToManyDataCollector = isOneToManyDataCollector;
            _allSections = allSections?.ToList();
            // Rules for which the filter returns null are dropped here, so later code never sees
            // them.
            _branchingRules = branchingRules?.Select(r => FilterRulesForOneToMany(r)).Where(r => r != null).ToList() ?? new List<IBranchingRule>();
        }

        /// <summary>
        /// Works on the live sections, so with allowFieldUpdates left true the calculation,
        /// set-value, timer and date fields of _allSections are rewritten as a side effect.
        /// </summary>
        public BranchingEvaluationResult EvaluateBranching(bool allowFieldUpdates = true, bool isDoNotPublishSelected = false)
        {
            return EvaluateBranching_Internal(_allSections, allowFieldUpdates, isDoNotPublishSelected);
        }

        /// <summary>
        /// Recomputes only the date-calculation fields of the live sections, without evaluating any
        /// branching.
        /// </summary>
        public void PopulateDateCalculationFields(bool isSubmit = false, bool todayOnly = false)
        {
            PopulateDateCalculationFields(_allSections, isSubmit, todayOnly);
        }

        /// <summary>
        /// Returns true when setting field to newValue would clear a timer, hide a field that holds
        /// a value (unless that field is re-shown in its own repeated instance), or hide a section
        /// holding entered data.
        /// </summary>
        public bool WillUpdateHidePopulatedField(Field field, object newValue, bool isDoNotPublishSelected)
        {
            // The proposed value and every field update made by the evaluation land on these
            // DeepClone copies rather than on _allSections.
            var allSectionsCopy = _allSections
                .Select(s => s.DeepClone())
                .ToList();

            var allFieldsCopy = allSectionsCopy?
                .Select(s => s.Fields)
                .SelectMany(f => f)
                .ToList();

            // The field is located by UniqueKey; Single throws if the copies contain no such field
            // or more than one.
            allSectionsCopy
                .SelectMany(s => s.Fields)
                .Single(f => f.DataCollectorSubmissionField.UniqueKey == field.DataCollectorSubmissionField.UniqueKey)
                .SetValue(newValue);

            var result = EvaluateBranching_Internal(allSectionsCopy, true, isDoNotPublishSelected);

            if (result.HasClearedTimerField) // Don't hide timer - it's cleared!
            {
                return true;
            }

            // Check that no populated fields are being hidden
            foreach (var fieldToHide in result.FieldsToHide)
            {
                // One reference ID can match several fields, one for each repeated section
                // instance, so each copy is checked.
                foreach (var fieldToCheck in allFieldsCopy.Where(f => f.DataCollectorField.DataCollectorFieldReferenceID == fieldToHide))
                {
                    if (fieldToCheck.HasValue)
                    {
                        // RepeatedFieldsToShow pairs a reference ID with an instance ID string. A
                        // field re-shown for its own instance therefore does not count as hidden,
                        // even though its reference ID is in FieldsToHide.
                        if (!result.RepeatedFieldsToShow.Contains((fieldToHide, fieldToCheck.SectionInstanceID?.ToString())))
                        {
                            return true;
                        }
                    }
                }
            }

            // Check that no populated sections are being hidden
            foreach (var sectionToHide in result.SectionsToHide)
            {
                // Sections are matched by comparing their ID as a string with the hidden entry.
                foreach (var sectionToCheck in allSectionsCopy.Where(s => s.ID.ToString() == sectionToHide))
                {
                    // Calculation, set-value and date-calculation fields are excluded because they
                    // hold derived values. The check compares exact runtime types, so subclasses
                    // of these types are not excluded.
                    if (sectionToCheck.Fields.Any(f => f.HasValue
                        && f.GetType() != typeof(CalculationField)
                        && f.GetType() != typeof(SetValueField)
                        && f.GetType() != typeof(DateCalculationField)))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        #region Private Methods

        /// <summary>
        /// Hide-first, show-on-match: every target of a section, question or published-in rule
        /// starts out hidden. A target stays hidden unless some rule pointing at it matches its
        /// trigger field.
        /// </summary>
        BranchingEvaluationResult EvaluateBranching_Internal(List<Section> sections, bool allowFieldUpdates, bool isDoNotPublishSelected)
        {
            // Unlike the Populate methods, this list also keeps fields from orphaned one-to-many
            // sections, so rules can still match triggers located there.
            var allFields = sections?.Select(s => s.Fields).SelectMany(f => f).ToList();

            var res = new BranchingEvaluationResult();

            res.HideSections(
                _branchingRules
                    .OfType<SectionRule>()
                    .SelectMany(sr => sr.Sections));

            res.HideFields(
                _branchingRules
                    .OfType<QuestionRule>()
                    .SelectMany(sr => sr.Fields));

            res.HideFields(
                _branchingRules
                    .OfType<PublishedInRule>()
                    .SelectMany(sr => sr.Fields));

            // The order matters. Calculations read set-value fields, set-value rules can react to
            // calculated values, timers read calculation results, and date calculations run last
            // on the settled values. This method never sets IsHiddenByBranching, so the hidden
            // checks inside the Populate methods see the state set outside it.
            if (allowFieldUpdates)
            {
                PopulateCalculationFields(sections);

                // PopulateSetValueFields returns true whenever it changed a value, and each change
                // is followed by a new calculation pass. The loop breaks when the counter reaches
                // 21, so there are at most 21 set-value passes even when two rules keep changing
                // each other's targets.
                int maxSetValueRuns = 0;
                while (PopulateSetValueFields(sections))
                {
                    PopulateCalculationFields(sections);
                    maxSetValueRuns++;
                    if (maxSetValueRuns > 20) break;
                }

                // Set only from the timer update, so the flag is false whenever allowFieldUpdates
                // is false.
                res.HasClearedTimerField = UpdateTimerDurations(sections);

                PopulateDateCalculationFields(sections);
            }

            // Published-in rules are left out here because their targets depend only on
            // isDoNotPublishSelected.
            foreach (var rule in _branchingRules.Where(r => r is SectionRule || r is QuestionRule))
            {
                // Each trigger field with the rule's reference ID is tested separately, so a
                // trigger inside a repeated section is evaluated once per instance.
                foreach (var field in allFields.Where(f => f.DataCollectorField.DataCollectorFieldReferenceID == rule.FieldReferenceId))
                {
                    if (field != null && IsMatch(rule, field))
                    {
                        if (rule is SectionRule sectionRule)
                        {
                            res.ShowSections(sectionRule.Sections);
                        }
                        else if (rule is QuestionRule questionRule)
                        {
                            // A trigger inside a section instance shows targets located in
                            // repeating sections only for that same instance. Its other targets
                            // are shown for the whole form.
                            if (field.SectionInstanceID != null)
                            {
                                // Only sections with the trigger's InstanceID are searched, so
                                // target fields from other instances of the repeating section are
                                // not affected.
                                var fieldsInRepeatedSection = FindFieldsInRepeatingSection(sections.Where(s => s.InstanceID == field.SectionInstanceID), questionRule.Fields);
                                res.ShowRepeatedFields(fieldsInRepeatedSection, field.SectionInstanceID.Value.ToString());
                                res.ShowFields(questionRule.Fields.Where(f => !fieldsInRepeatedSection.Contains(f)));
                            }
                            else
                            {
                                res.ShowFields(questionRule.Fields);
                            }
                        }
                    }
                }
            }

            // A published-in target stays hidden unless the caller reports that do-not-publish is
            // selected; the trigger field's value is never checked.
            foreach (var rule in _branchingRules.Where(r => r is PublishedInRule))
            {
                if (isDoNotPublishSelected)
                {
                    res.ShowFields((rule as PublishedInRule).Fields);
                }
            }

            return res;
        }

        /// <summary>
        /// Repeats passes until every unlocked calculation is complete, with at most 20 passes. A
        /// field whose source is another, still incomplete calculation waits for a later pass, so
        /// chains of dependent calculations settle in dependency order. Operators apply strictly
        /// left to right, with no precedence.
        /// </summary>
        void PopulateCalculationFields(List<Section> sections)
        {
            var fields = sections?
                .Where(s => !s.IsOrphanedOneToManySection)
                .Select(s => s.Fields)
                .SelectMany(f => f)
                .ToList();

            var calculationFields = fields?
                .OfType<CalculationField>()
                .Where(f => !f.IsLocked)
                .ToList();

            // Flags are reset on each call, so every evaluation recomputes all unlocked
            // calculations from scratch.
            calculationFields.ForEach(f => f.CalculationComplete = false);

            int calculationAttempts = 0;
            while (calculationAttempts < 20 && calculationFields.Where(f => !f.IsLocked).Any(f => !f.CalculationComplete))
            {
                calculationAttempts++;

                foreach (var field in calculationFields.Where(f => !f.CalculationComplete && !f.IsLocked).ToList())
                {
                    // A hidden calculation is cleared and marked complete, so dependents can
                    // proceed; GetDecimalFieldValue reads an empty calculation as 0.
                    if (field.IsHiddenByBranching)
                    {
                        field.CalculationComplete = true;
                        field.ClearValue();
                    }
                    else
                    {
                        decimal dResult = 0;
                        // Each rule's Operator joins its value to the next rule's value, so the
                        // first value is added to 0. For example, with 5 (Multiply), 3 (Subtract)
                        // and 2 (Result): 0+5=5, 5*3=15, 15-2=13, which is stored as 13.00.
                        string sOperator = "Add";

                        foreach (var calculationRule in field.CalculationRules.OrderBy(r => r.SortOrder))
                        {
                            var calcResult = false;

                            // A fixed value takes precedence over a source field; a rule with
                            // neither yields null.
                            decimal? sourceValue = calculationRule.FixedValue is not null
                                ? calculationRule.FixedValue
                                : string.IsNullOrEmpty(calculationRule.SourceFieldReferenceId)
                                    ? null
                                    : GetDecimalFieldValue(fields, calculationRule.SourceFieldReferenceId, field.SectionInstanceID, calculationRule.AggregateFunction, out calcResult);

                            // When the source is an unfinished calculation, the field is left
                            // incomplete and retried next pass. When the source is simply empty,
                            // the field is final with no value.
                            if (calcResult || sourceValue == null)
                            {
                                field.CalculationComplete = !calcResult;
                                field.Value = null;
                                break;
                            }
                            else if (sOperator == "Divide" && sourceValue.Value == 0)
                            {
                                field.CalculationComplete = !calcResult;
                                field.Value = null;
                                break;
                            }

                            // Operator names not listed here leave the running total unchanged.
                            switch (sOperator)
                            {
                                case "Add":
                                    dResult = dResult + sourceValue.Value;
                                    break;
                                case "Subtract":
                                    dResult = dResult - sourceValue.Value;
                                    break;
                                case "Multiply":
                                    dResult = dResult * sourceValue.Value;
                                    break;
                                case "Divide":
                                    dResult = dResult / sourceValue.Value;
                                    break;
                            }

                            sOperator = calculationRule.Operator;

                            if (sOperator == "Result")
                            {
                                // Decimal.Round defaults to banker's rounding, so 2.345 becomes
                                // 2.34 and 2.355 becomes 2.36.
                                field.Value = Decimal.Round(dResult, 2);
                                field.CalculationComplete = true;
                                break;
                            }
                        }

                        // Running out of rules without reaching a Result operator leaves a
                        // completed field empty.
                        if (sOperator != "Result" && field.CalculationComplete)
                        {
                            field.Value = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gives one operand of a date calculation: the corrected current UTC time for a today
        /// rule, otherwise the source field's date, or null when no source is named.
        /// </summary>
        DateTime? GetRuleValue(DataCollectorFieldDateCalculationRule rule, List<Field> fields, DateCalculationField calculationField)
        {
            if (!rule.IsToday)
            {
                if (string.IsNullOrEmpty(rule.SourceFieldReferenceId))
                {
                    return null;
                }
                else
                {
                    return GetDateCalculationFieldValue(fields, rule.SourceFieldReferenceId, calculationField.SectionInstanceID);
                }
            }
            else
            {
                return DateTimeHelper.UTCNowCorrected();
            }
        }

        /// <summary>
        /// Uses the same multi-pass loop as the numeric calculations. Only fields with exactly two
        /// rules, one of which names an existing source field, are computed. A field that fails or
        /// does not qualify stays incomplete and is retried until the 20 passes run out; its value
        /// is left untouched unless a calculation ran and failed.
        /// </summary>
        void PopulateDateCalculationFields(List<Section> sections, bool isSubmit = false, bool todayOnly = false)
        {
            var fields = sections?
                .Where(s => !s.IsOrphanedOneToManySection)
                .Select(s => s.Fields)
                .SelectMany(f => f)
                .ToList();

            var calculationFields = fields?
                .OfType<DateCalculationField>()
                .Where(f => !f.IsLocked)
                .ToList();

            calculationFields.ForEach(f => f.CalculationComplete = false);

            int calculationAttempts = 0;
            while (calculationAttempts < 20 && calculationFields.Where(f => !f.IsLocked).Any(f => !f.CalculationComplete))
            {
                calculationAttempts++;

                // ToList snapshots the pending fields, so flags changed during this pass take
                // effect on the next pass.
                foreach (var field in calculationFields.Where(f => !f.CalculationComplete && !f.IsLocked).ToList())
                {
                    if (field.IsHiddenByBranching)
                    {
                        field.CalculationComplete = true;
                        field.ClearValue();
                    }
                    else
                    {
                        try
                        {
                            var rules = field.DateCalculationRules;

                            // Fields without exactly two rules are skipped, which leaves them
                            // incomplete and unchanged.
                            if (rules != null && rules.Count() == 2)
                            {
                                // The first non-today rule with a source is used only to find the
                                // field whose type decides the date format.
                                var resultField = rules.FirstOrDefault(r => !r.IsToday && !string.IsNullOrEmpty(r.SourceFieldReferenceId));

                                if (resultField != null)
                                {
                                    var valueField = GetField(fields, resultField.SourceFieldReferenceId, field.SectionInstanceID);

                                    if (valueField != null)
                                    {
                                        string fieldType = GetFieldType(valueField);

                                        // After sorting by SortOrder, the first and last of the
                                        // two rules become the left and right operands.
                                        rules = rules.OrderBy(r => r.SortOrder).ToList();

                                        var rule1 = rules.First();
                                        var rule1Value = GetRuleValue(rule1, fields, field);
                                        var rule2 = rules.Last();
                                        var rule2Value = GetRuleValue(rule2, fields, field);

                                        bool usesTodayRule = rule1.IsToday || rule2.IsToday;

                                        // With todayOnly set, only calculations involving a today
                                        // rule are refreshed; the others keep their current value.
                                        if (!todayOnly || usesTodayRule)
                                        {
                                            bool success;
                                            string result;

                                            // On submit, a formula that involves today is
                                            // evaluated with the current time zone through
                                            // CalculateFormula. Every other case uses
                                            // CalculateValue.
                                            if (isSubmit && usesTodayRule)
                                            {
                                                success = DateCalculationHelper.CalculateFormula(fieldType,
                                                    rule1Value,
                                                    rule1.Operator,
                                                    rule1.IsToday,
                                                    rule2Value,
                                                    rule2.Operator,
                                                    rule2.IsToday,
                                                    field.DateCalculationExcludeWeekends,
                                                    field.DateCalculationExcludeFirstDay,
                                                    DateTimeHelper.GetCurrentTimeZone(),
                                                    out result);
                                            }
                                            else
                                            {
                                                success = DateCalculationHelper.CalculateValue(fieldType,
                                                rule1Value,
                                                rule1.Operator,
                                                rule2Value,
                                                rule2.Operator,
                                                field.DateCalculationExcludeWeekends,
                                                field.DateCalculationExcludeFirstDay,
                                                out result);
                                            }

                                            field.CalculationComplete = success;
                                            // A failed calculation stores an empty string and
                                            // stays incomplete, so it is attempted again on the
                                            // next pass.
                                            field.Value = success ? result : string.Empty;
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // An exception is logged and the field stays incomplete, so one faulty
                            // field does not stop the others.
                            Logging.LogException(ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies a calculation result into every timer that names a duration source, and returns
        /// true when any timer lost its value because of this.
        /// </summary>
        bool UpdateTimerDurations(List<Section> sections)
        {
            bool clearedDuration = false;

            var fields = sections?
                .Where(s => !s.IsOrphanedOneToManySection)
                .Select(s => s.Fields)
                .SelectMany(f => f)
                .ToList();

            var timerFields = fields?.OfType<TimerField>().Where(f => f.DataCollectorField.TimerDurationFromFieldReferenceId != null).ToList();

            foreach (var field in timerFields)
            {
                // The source is matched by the calculation field's ID, within the timer's own
                // instance or outside any repeated section.
                var calcField = fields?.OfType<CalculationField>().FirstOrDefault(f => f.ID == field.DataCollectorField.TimerDurationFromFieldReferenceId && (f.SectionInstanceID == field.SectionInstanceID || f.SectionInstanceID == null));

                if (calcField != null)
                {
                    bool hadValue = field.HasValue;

                    // An empty calculation gives a duration of 0 seconds.
                    decimal newDuration = calcField.Value.GetValueOrDefault();

                    if (calcField.ConvertToHoursAndMinutes)
                    {
                        // Here the calculated value is taken as hours, so 1.5 becomes 5400
                        // seconds.
                        newDuration = newDuration * 3600;
                    }

                    // Convert.ToInt32 rounds to the nearest integer with ties to even, so 2.5
                    // becomes 2, and it throws OverflowException outside the Int32 range.
                    field.DurationInSeconds = Convert.ToInt32(newDuration);

                    // Becomes true when a timer reported HasValue before the assignment and not
                    // after it, and stays true for the remaining timers.
                    clearedDuration = (hadValue && !field.HasValue) || clearedDuration;
                }
            }

            return clearedDuration;
        }

        /// <summary>
        /// Returns true when any set-value field changed, which makes EvaluateBranching_Internal
        /// recalculate and call again. Matching rules run in SortOrder and the last assignment
        /// wins. Every unlocked set-value field that no matching rule assigned is then cleared.
        /// </summary>
        bool PopulateSetValueFields(List<Section> sections)
        {
            bool dirty = false;

            var fields = sections?
                .Where(s => !s.IsOrphanedOneToManySection)
                .Select(s => s.Fields)
                .SelectMany(f => f)
                .ToList();

            // This is the list of clearing candidates. Locked fields are left out of it, but rules
            // can still assign them.
            var setValueFields = fields?
                    .OfType<SetValueField>()
                    .Where(f => !f.IsLocked) // Don't clear value for locked fields (if locked, lets assume uneditable through normal means)
                    .ToList();

            // Each rule has its own try block, so an exception in one rule is logged and the
            // remaining rules still run.
            foreach (var rule in _branchingRules.OfType<SetValueRule>().OrderBy(r => r.SortOrder))
            {
                try
                {
                    foreach (var field in fields.Where(f => f.DataCollectorField.DataCollectorFieldReferenceID == rule.FieldReferenceId))
                    {
                        if (field != null && IsMatch(rule, field))
                        {
                            foreach (var option in rule.Options)
                            {
                                // The target is the first set-value field in exactly the trigger's
                                // section instance that offers an option with this ReferenceID. A
                                // trigger outside repeated sections therefore reaches only targets
                                // that are also outside them.
                                var fieldToUpdate = fields.OfType<SetValueField>().FirstOrDefault(f => f.SectionInstanceID == field.SectionInstanceID && f.Options.Any(o => o.ReferenceID.ToString() == option));

                                if (fieldToUpdate != null && !fieldToUpdate.IsHiddenByBranching) // Don't clear value if hidden. This will cause issues when a prior q (oprionField) resets branching and then resets the setvalue value before next branching check
                                {
                                    var newValue = fieldToUpdate.Options.FirstOrDefault(o => o.ReferenceID.ToString() == option);

                                    // Only a change of ReferenceID counts as dirty, so reassigning
                                    // the same option does not trigger another pass.
                                    if (fieldToUpdate.Value?.ReferenceID != newValue?.ReferenceID)
                                    {
                                        dirty = true;
                                    }

                                    fieldToUpdate.Value = newValue;

                                    // A field assigned by a rule is removed from the clearing
                                    // list. A hidden target is neither assigned nor removed.
                                    if (setValueFields.Contains(fieldToUpdate))
                                    {
                                        setValueFields.Remove(fieldToUpdate);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logging.LogException(ex);
                }
            }

            foreach (var field in setValueFields)
            {
                if (field.HasValue)
                {
                    dirty = true;

                    field.ClearValue();
                }
            }

            return dirty;
        }

        /// <summary>
        /// Returns the first field with this reference ID that lies in the given instance or
        /// outside any repeated section; null when there is none.
        /// </summary>
        Field GetField(List<Field> fields, string fieldReferenceId, Guid? sectionInstanceId)
        {
            return fields.FirstOrDefault(f => f.DataCollectorField.DataCollectorFieldReferenceID == fieldReferenceId && (f.SectionInstanceID == sectionInstanceId || f.SectionInstanceID == null));
        }

        /// <summary>
        /// These strings tell DateCalculationHelper how to treat the operands. Any other field type
        /// yields null.
        /// </summary>
        string GetFieldType(Field field)
        {
            if (field is DateField)
                return "Date";
            else if (field is DateTimeField)
                return "DateAndTime";
            else if (field is TimeField)
                return "Time";
            else
                return null;
        }

        /// <summary>
        /// Only the first matching field is examined, because the loop returns on its first
        /// iteration.
        /// </summary>
        DateTime? GetDateCalculationFieldValue(List<Field> fields, string fieldReferenceId, Guid? sectionInstanceId)
        {
            foreach (var field in fields.Where(f => f.DataCollectorField.DataCollectorFieldReferenceID == fieldReferenceId && (f.SectionInstanceID == sectionInstanceId || f.SectionInstanceID == null)))
            {
                DateTime? result = null;

                if (field is DateField && field.HasValue)
                {
                    result = (field as DateField).Value;
                }
                else if (field is DateTimeField && field.HasValue)
                {
                    result = (field as DateTimeField).Value;
                }
                else if (field is TimeField && field.HasValue)
                {
                    // A time-only value is placed on today's date from the corrected UTC clock, so
                    // 14:30 becomes today at 14:30.
                    var timeValue = (field as TimeField).Value;

                    if (timeValue.HasValue)
                    {
                        var now = DateTimeHelper.UTCNowCorrected();
                        var today = now.Date;
                        var offset = timeValue;
                        result = today + offset;
                    }
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// Without an aggregate function, returns the first matching field's value, or null when
        /// that field is empty or cannot be parsed. With an aggregate function the instance filter
        /// is lifted, so fields from every instance are read.
        /// </summary>
        decimal? GetDecimalFieldValue(List<Field> fields, string fieldReferenceId, Guid? sectionInstanceId, string aggregateFunction, out bool includesIncompleteCalculation)
        {
            includesIncompleteCalculation = false;

            decimal? aggregateValue = null;

            // A non-empty aggregateFunction makes this condition true for every instance, which is
            // what allows summing across repeated sections.
            foreach (var field in fields.Where(f => f.DataCollectorField.DataCollectorFieldReferenceID == fieldReferenceId && (f.SectionInstanceID == sectionInstanceId || f.SectionInstanceID == null || !string.IsNullOrEmpty(aggregateFunction))))
            {
                decimal? result = null;
                if (field is NumberField && field.HasValue)
                {
                    result = (field as NumberField).Value;
                }
                if (field is CurrencyField && field.HasValue)
                {
                    result = (field as CurrencyField).Value;
                }

                // The option title is split on '|' and the part at StringSplitIndex is parsed, so
                // "Large|3" with index 1 gives 3. Any failure is logged and leaves the result
                // null.
                if (field is SelectField && field.HasValue)
                {
                    var fieldValue = (field as SelectField).Value?.Title;
                    var splitIndex = (field as SelectField).StringSplitIndex;
                    try
                    {
                        result = decimal.Parse(fieldValue.Split('|')[splitIndex.Value]);
                    }
                    catch (Exception ex)
                    {
                        Logging.LogException(ex, $"SelectField {field.FieldName} {field.ID} {fieldValue} {splitIndex}");
                    }
                }

                if (field is GlobalDataFieldField && field.HasValue)
                {
                    var fieldValue = (field as GlobalDataFieldField).Value?.FirstOrDefault()?.Title;
                    var splitIndex = (field as GlobalDataFieldField).StringSplitIndex;
                    try
                    {
                        result = decimal.Parse(fieldValue.Split('|')[splitIndex.Value]);
                    }
                    catch (Exception ex)
                    {
                        Logging.LogException(ex, $"GlobalDataFieldField {field.FieldName} {field.ID} {fieldValue} {splitIndex}");
                    }
                }

                // Each calculation field reassigns the flag, so it reflects the last calculation
                // field enumerated. An empty calculation counts as 0.
                if (field is CalculationField)
                {
                    includesIncompleteCalculation = !(field as CalculationField).CalculationComplete;
                    result = field.HasValue ? (field as CalculationField).Value : 0;
                }

                if (field is SetValueField && field.HasValue)
                {
                    try
                    {
                        // The whole title of the chosen option is parsed as the number.
                        result = decimal.Parse((field as SetValueField).Value?.Title);
                    }
                    catch (Exception ex)
                    {
                        Logging.LogException(ex, $"CalculationField {field.FieldName} {field.ID}");
                    }
                }

                if (string.IsNullOrEmpty(aggregateFunction))
                {
                    return result;
                }

                // In a one-to-many data collector no aggregation is done, so an aggregate request
                // returns null.
                if (!_isOneToManyDataCollector)
                {
                    if (aggregateValue == null && result != null)
                    {
                        // The total starts only at the first non-null value. For fields holding 2,
                        // nothing and 3, SUM gives 2, 2, then 5; if every field is empty, the
                        // result stays null.
                        aggregateValue = 0;
                    }

                    // ToUpper makes the function name case-insensitive. Any function other than
                    // SUM returns null at the first field.
                    if (aggregateFunction.ToUpper() == "SUM")
                    {
                        aggregateValue = aggregateValue + result.GetValueOrDefault();
                    }
                    else
                    {
                        return null;
                    }
                }
            }

            return aggregateValue;
        }

        #endregion

        #region Branch Filters

        /// <summary>
        /// In a one-to-many data collector opened outside a one-to-many record, a rule is dropped
        /// when its trigger field sits in a repeating section none of whose fields has an instance
        /// ID.
        /// </summary>
        IBranchingRule FilterRulesForOneToMany(IBranchingRule source)
        {
            if (_isOneToManyDataCollector && !_isOneToManyRecord)
            {
                // The trigger is found by comparing each field's ID as a string with the rule's
                // reference ID, looking only in sections that allow more than one instance.
                var parentOneToMany = _allSections.Where(s => s.AllowedSectionInstancesCount > 1).FirstOrDefault(s => s.Fields.Any(f => f.ID.ToString() == source.FieldReferenceId));

                if (parentOneToMany != null)
                {
                    if (!parentOneToMany.Fields.Any(f => f.SectionInstanceID != null))
                    {
                        return null;
                    }
                }
            }

            return source;
        }

        /// <summary>
        /// Returns, as strings, the IDs of the listed target fields that lie in repeating sections
        /// among the given sections. The query is lazy and is re-run each time it is enumerated.
        /// </summary>
        IEnumerable<string> FindFieldsInRepeatingSection(IEnumerable<Section> sections, IEnumerable<string> fields)
        {
            return sections
                .Where(s => s.AllowedSectionInstancesCount > 1)
                .Select(s => s.Fields)
                .SelectMany(f => f)
                .Where(f => fields.Contains(f.ID.ToString()))
                .Select(f => f.ID.ToString());
        }

        #endregion

        #region Rule Matching

        /// <summary>
        /// Picks the comparison from the first interface the field implements, in the order listed.
        /// This class always calls it with the default arguments, so the field's own value is
        /// tested; the override arguments let a caller test a supplied value instead.
        /// </summary>
        bool IsMatch(IBranchingRule rule, Field field, bool overrideValueToCheck = false, object fieldValueToCheck = null, bool useFieldLastChanged = false)
        {
            if (field is ISelectField)
            {
                return IsSelectMatch((ISelectField)field, rule.Operator, rule.FieldValue, overrideValueToCheck, fieldValueToCheck);
            }
            else if (field is INumericField)
            {
                return IsNumberMatch((INumericField)field, rule.Operator, rule.FieldValue, overrideValueToCheck, fieldValueToCheck);
            }
            else if (field is IDateField)
            {
                return IsDateMatch((IDateField)field, rule.Operator, overrideValueToCheck, fieldValueToCheck, useFieldLastChanged);
            }
            else if (field is IMediaField)
            {
                return IsMediaMatch((IMediaField)field, rule.Operator, overrideValueToCheck, fieldValueToCheck);
            }
            else if (field is ITimerField)
            {
                return IsTimerMatch((ITimerField)field, rule.Operator, overrideValueToCheck, fieldValueToCheck);
            }
            else if (field is ITimeField)
            {
                return IsTimeMatch((ITimeField)field, rule.Operator, rule.FieldValue, overrideValueToCheck, fieldValueToCheck);
            }
            else
            {
                // For other field types, any operator except IsPopulated matches unconditionally.
                return rule.Operator != RuleOperator.IsPopulated || IsFieldPopulatedMatch(field, overrideValueToCheck, fieldValueToCheck);
            }
        }

        bool IsTimeMatch(ITimeField timeField, RuleOperator ruleOperator, string ruleFieldValue, bool overrideValueToCheck = false, object fieldValueToCheck = null)
        {
            // An empty value fails every operator, because the check below runs before the switch.
            TimeSpan? valueToCheck = overrideValueToCheck ? fieldValueToCheck as TimeSpan? : timeField.Value;

            var validRuleValue = TimeSpan.TryParse(ruleFieldValue, out TimeSpan ruleValue);

            if (!valueToCheck.HasValue) return false;

            switch (ruleOperator)
            {
                case RuleOperator.EqualsTo:
                    return validRuleValue && valueToCheck.Value.TrimSeconds() == ruleValue;
                case RuleOperator.IsRange:
                    // The range is "from,to" and inclusive, so "09:00,17:00" matches 17:00. A
                    // range that cannot be parsed matches everything.
                    string[] strRange = ruleFieldValue.Split(',');
                    if (strRange.Length != 2 || !TimeSpan.TryParse(strRange[0], out TimeSpan utcFrom) || !TimeSpan.TryParse(strRange[1], out TimeSpan utcTo))
                    {
                        return true;
                    }

                    return valueToCheck.Value.TrimSeconds() >= utcFrom && valueToCheck.Value.TrimSeconds() <= utcTo;
                case RuleOperator.IsGreaterThan:
                    return validRuleValue && valueToCheck.Value.TrimSeconds() > ruleValue;
                case RuleOperator.IsLessThan:
                    return validRuleValue && valueToCheck.Value.TrimSeconds() < ruleValue;
                case RuleOperator.IsPopulated:
                    return valueToCheck.HasValue;
                default:
                    return false;
            }
        }

        bool IsSelectMatch(ISelectField selectField, RuleOperator ruleOperator, string ruleFieldValue, bool overrideValueToCheck = false, object fieldValueToCheck = null)
        {
            // Used only on the override path: a supplied list is used as it is, and a single
            // option is wrapped in a new list.
            var valueToCheck = fieldValueToCheck as List<SelectOption> ?? new List<SelectOption>();
            if (fieldValueToCheck != null && fieldValueToCheck is SelectOption)
            {
                valueToCheck.Add(fieldValueToCheck as SelectOption);
            }

            // A rule stores its option values separated by newlines.
            string[] ruleFieldValueOptions = ruleFieldValue?.Split('\n');
            // Cascading selects compare option ReferenceIDs; other selects compare option titles.
            bool isCascadingSelect = (selectField as GlobalDataFieldField)?.IsCascadingSelect == true;

            switch (ruleOperator)
            {
                // With rule "Red\nBlue" and Red, Blue and Green selected, Contains is true,
                // EqualsTo is false (3 options against 2) and DoesNotContain is false.
                case RuleOperator.Contains:
                    if (!overrideValueToCheck)
                    {
                        return selectField.HasAllOptionsSelected(ruleFieldValueOptions);
                    }
                    else
                    {
                        return ruleFieldValueOptions?.All(o => valueToCheck.Select(op => GetSelectOptionValue(isCascadingSelect, op)).Contains(o)) != false;
                    }
                case RuleOperator.DoesNotContain:
                    // An empty selection never satisfies DoesNotContain.
                    if ((!overrideValueToCheck && !selectField.HasValue) || (overrideValueToCheck && valueToCheck?.Any() != true))
                    {
                        return false;
                    }

                    if (!overrideValueToCheck)
                    {
                        return !selectField.HasSelectedOption(ruleFieldValueOptions);
                    }
                    else
                    {
                        return !valueToCheck?.Where(o => ruleFieldValueOptions?.Contains(GetSelectOptionValue(isCascadingSelect, o)) == true).Any() == true;
                    }
                case RuleOperator.EqualsTo:
                    if (!overrideValueToCheck)
                    {
                        return selectField.HasSameOptionsSelected(ruleFieldValueOptions);
                    }
                    else
                    {
                        return (ruleFieldValueOptions?.Length ?? 0) == (valueToCheck?.Count() ?? 0) &&
                            ruleFieldValueOptions?.All(o => valueToCheck.Select(v => GetSelectOptionValue(isCascadingSelect, v)).Contains(o)) != false;
                    }
                case RuleOperator.IsPopulated:
                    if (!overrideValueToCheck)
                    {
                        return selectField.HasValue;
                    }
                    else
                    {
                        return valueToCheck.Count > 0;
                    }
                default:
                    return false;
            }
        }

        string GetSelectOptionValue(bool isCascadingSelect, SelectOption option)
        {
            return isCascadingSelect
                ? option.ReferenceID.ToString()
                : option.Title;
        }

        /// <summary>
        /// Comparisons with an empty value use lifted operators, which return false, so only
        /// IsPopulated can tell an empty field apart.
        /// </summary>
        bool IsNumberMatch(INumericField numericField, RuleOperator ruleOperator, string ruleFieldValue, bool overrideValueToCheck = false, object fieldValueToCheck = null)
        {
            decimal? valueToCheck = overrideValueToCheck ? fieldValueToCheck as decimal? : numericField.Value;

            var validRuleValue = decimal.TryParse(ruleFieldValue, out decimal ruleValue);

            switch (ruleOperator)
            {
                case RuleOperator.EqualsTo:
                    return validRuleValue && valueToCheck == ruleValue;
                case RuleOperator.IsRange:
                    // Inclusive "from,to": the rule "1,10" matches 10. A range that cannot be
                    // parsed matches everything.
                    string[] strRange = ruleFieldValue.Split(',');
                    if (strRange.Length != 2 || !decimal.TryParse(strRange[0], out decimal utcFrom) || !decimal.TryParse(strRange[1], out decimal utcTo))
                    {
                        return true;
                    }

                    return valueToCheck >= utcFrom && valueToCheck <= utcTo;
                case RuleOperator.IsGreaterThan:
                    return validRuleValue && valueToCheck > ruleValue;
                case RuleOperator.IsLessThan:
                    return validRuleValue && valueToCheck < ruleValue;
                case RuleOperator.IsPopulated:
                    return valueToCheck.HasValue;
                default:
                    return false;
            }
        }

        bool IsDateMatch(IDateField dateField, RuleOperator ruleOperator, bool overrideValueToCheck = false, object fieldValueToCheck = null, bool useFieldLastChanged = false)
        {
            DateTime? valueToCheck = overrideValueToCheck ? fieldValueToCheck as DateTime? : dateField.Value;
            // Dates are judged against the day the field was last changed rather than today,
            // unless an override value is supplied without useFieldLastChanged.
            DateTime lastChanged = overrideValueToCheck && !useFieldLastChanged ? DateTimeHelper.NowCorrected() : dateField.LastChanged;

            switch (ruleOperator)
            {
                case RuleOperator.IsCurrentDate:
                    // Only the date part is compared, so a value on the 5th with LastChanged on
                    // the 4th counts as a future date.
                    return valueToCheck != null && valueToCheck.Value.Date == lastChanged.Date;
                case RuleOperator.IsFutureDate:
                    return valueToCheck != null && valueToCheck.Value.Date > lastChanged.Date;
                case RuleOperator.IsPastDate:
                    return valueToCheck != null && valueToCheck.Value.Date < lastChanged.Date;
                case RuleOperator.IsPopulated:
                    return valueToCheck.HasValue;
                default:
                    return false;
            }
        }

        bool IsMediaMatch(IMediaField mediaField, RuleOperator ruleOperator, bool overrideValueToCheck = false, object fieldValueToCheck = null)
        {
            switch (ruleOperator)
            {
                case RuleOperator.IsPopulated:
                    // On the override path the supplied object must be a boxed int count; more
                    // than zero means populated.
                    return overrideValueToCheck ? (int)fieldValueToCheck > 0 : mediaField.HasValue;
                default:
                    return false;
            }
        }

        bool IsTimerMatch(ITimerField timerField, RuleOperator ruleOperator, bool overrideValueToCheck = false, object fieldValueToCheck = null)
        {
            switch (ruleOperator)
            {
                case RuleOperator.EqualsToZero:
                    // Matches when the timer reports HasValue, or when the supplied override is
                    // true.
                    return overrideValueToCheck ? (bool)fieldValueToCheck : timerField.HasValue;
                default:
                    return false;
            }
        }

        bool IsFieldPopulatedMatch(Field field, bool overrideValueToCheck = false, object fieldValueToCheck = null)
        {
            // An override value counts as populated when its ToString text is not empty.
            return overrideValueToCheck ? fieldValueToCheck != null && !string.IsNullOrEmpty(fieldValueToCheck.ToString()) : field.HasValue;
        }

        #endregion

        /// <summary>
        /// Drops both references; the sections themselves are not disposed.
        /// </summary>
        public void Dispose()
        {
            _branchingRules = null;
            _allSections = null;
        }
    }
}
