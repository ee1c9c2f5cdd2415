/*
 * Builds and evaluates date and time difference formulas for calculated fields. CalculateFormula
 * turns a rule pair where exactly one side is Today into text shaped like
 * "=ExcludeFirstDay(ExcludeWeekends(Today(zone)-(value)))". CalculateFormulaValue(string) later
 * parses that text back: it strips the Exclude wrappers, resolves Today in the stored zone through
 * DateTimeHelper.GetToday, and passes both values to the private CalculateValue. The public
 * CalculateValue uses that same private method when both rule values are fixed. Results are
 * readable text such as "3 days" or "2 days, 9 hours, 0 minutes".
 */
using MitaNex.Mobile.Constants;
using MitaNex.Mobile.Extensions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace MitaNex.Mobile.Helpers;

public static class DateCalculationHelper
{
    /// <summary>
    /// These formats set the text written into formulas and the only forms ParseFormulaValue
    /// accepts, so formulas built with other formats would no longer parse.
    /// </summary>
    private const string DateFormat = "yyyy-MM-dd";
    private const string TimeFormat = "HH:mm:ss";

    private static string? CalculateFormulaValue(string fieldType, DateTime value)
    {
        if (fieldType == "Date")
        {
            return value.ToString(DateFormat);
        }

        if (fieldType == "Time")
        {
            return value.ToString(TimeFormat);
        }

        if (fieldType == "DateAndTime")
        {
            return value.ToString($"{DateFormat}T{TimeFormat}");
        }

        return null;
    }

    /// <summary>
    /// Calculates the formula based on the first and second rules.
    /// </summary>
    /// <param name="fieldType">The type of the field.</param>
    /// <param name="firstRuleValue">The value of the first rule.</param>
    /// <param name="firstRuleOperator">The operator for the first rule.</param>
    /// <param name="firstRuleIsToday">Indicates whether the first rule is today.</param>
    /// <param name="secondRuleValue">The value of the second rule.</param>
    /// <param name="secondRuleOperator">The operator for the second rule.</param>
    /// <param name="secondRuleIsToday">Indicates whether the second rule is today.</param>
    /// <param name="excludeWeekends">Indicates whether to exclude weekends.</param>
    /// <param name="excludeFirstDay">Indicates whether to exclude the first day.</param>
    /// <param name="timeZone">The time zone.</param>
    /// <param name="result">The calculated formula value.</param>
    /// <returns>True if the formula was built.</returns>
    public static bool CalculateFormula(
        string fieldType,
        DateTime? firstRuleValue,
        string? firstRuleOperator,
        bool firstRuleIsToday,
        DateTime? secondRuleValue,
        string? secondRuleOperator,
        bool secondRuleIsToday,
        bool excludeWeekends,
        bool excludeFirstDay,
        string timeZone,
        out string? result)
    {
        result = null;

        // Only one rule may be Today. If both rules or neither rule is Today, the method returns
        // false and leaves result null.
        if (firstRuleIsToday != secondRuleIsToday)
        {
            // GetValueOrDefault turns a null from ToEnum into the enum's default value, and that
            // default then fails the Subtract/Result check below.
            var firstOperator = firstRuleOperator.ToEnum<DateCalculationOperator>().GetValueOrDefault();
            var secondOperator = secondRuleOperator.ToEnum<DateCalculationOperator>().GetValueOrDefault();

            if (firstOperator == DateCalculationOperator.Subtract && secondOperator == DateCalculationOperator.Result)
            {
                // The rule that is not Today must carry a value, because that value is the one
                // written into the formula.
                if ((firstRuleIsToday && secondRuleValue != null) ||
                    (secondRuleIsToday && firstRuleValue != null))
                {
                    // Despite its name, this always holds the Today token. The branch below puts
                    // it on whichever side the Today rule is.
                    var firstRuleFormula = $"Today({timeZone})";
                    string? formula;
                    if (firstRuleIsToday)
                    {
                        var secondRuleFormula = CalculateFormulaValue(fieldType, secondRuleValue!.Value);
                        // Example: a Date field with Today as the first rule gives
                        // "Today(zone)-(yyyy-MM-dd)", with the second rule's date filled in.
                        formula = $"{firstRuleFormula}-({secondRuleFormula})";
                    }
                    else
                    {
                        var firstRuleInnerFormula = CalculateFormulaValue(fieldType, firstRuleValue!.Value);
                        formula = $"({firstRuleInnerFormula})-{firstRuleFormula}";
                    }

                    // Only date-bearing types get wrapped, so a Time formula ignores both exclude
                    // flags. ExcludeWeekends ends up inside and ExcludeFirstDay outside. The
                    // parser accepts the wrappers in either order.
                    if (fieldType is "Date" or "DateAndTime")
                    {
                        if (excludeWeekends)
                        {
                            formula = $"ExcludeWeekends({formula})";
                        }

                        if (excludeFirstDay)
                        {
                            formula = $"ExcludeFirstDay({formula})";
                        }
                    }

                    // The leading "=" is the marker CalculateFormulaValue(string) checks for
                    // before it parses anything.
                    result = $"={formula}";

                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Calculates the date or time value based on the specified rules and operators.
    /// </summary>
    /// <param name="fieldType">The type of the field.</param>
    /// <param name="firstRuleValue">The value of the first rule.</param>
    /// <param name="firstRuleOperator">The operator for the first rule.</param>
    /// <param name="secondRuleValue">The value of the second rule.</param>
    /// <param name="secondRuleOperator">The operator for the second rule.</param>
    /// <param name="excludeWeekends">Indicates whether to exclude weekends from the calculation.</param>
    /// <param name="excludeFirstDay">Indicates whether to exclude the first day from the calculation.</param>
    /// <param name="result">The calculated result, if successful; otherwise, null.</param>
    /// <returns>True if calculated.</returns>
    public static bool CalculateValue(
        string fieldType,
        DateTime? firstRuleValue,
        string? firstRuleOperator,
        DateTime? secondRuleValue,
        string? secondRuleOperator,
        bool excludeWeekends,
        bool excludeFirstDay,
        out string? result)
    {
        result = null;
        var firstOperator = firstRuleOperator.ToEnum<DateCalculationOperator>().GetValueOrDefault();
        var secondOperator = secondRuleOperator.ToEnum<DateCalculationOperator>().GetValueOrDefault();

        // Only a Subtract rule followed by a Result rule, with both values present, is computed.
        // Any other combination returns false.
        if (firstOperator == DateCalculationOperator.Subtract &&
            secondOperator == DateCalculationOperator.Result &&
            firstRuleValue != null &&
            secondRuleValue != null)
        {
            var firstValue = firstRuleValue.Value;
            var secondValue = secondRuleValue.Value;
            if (CalculateValue(
                fieldType,
                firstValue,
                secondValue,
                excludeWeekends,
                excludeFirstDay,
                out string? operationResult))
            {
                result = operationResult;
                return true;
            }
        }

        return false;
    }

    private static bool CalculateValue(
        string fieldType,
        DateTime firstValue,
        DateTime secondValue,
        bool excludeWeekends,
        bool excludeFirstDay,
        out string? result)
    {
        result = null;
        if (fieldType == "Date" || fieldType == "DateAndTime")
        {
            // The swap puts the earlier value first, so the day count and the time-of-day wrap
            // below do not depend on the order of the arguments.
            if (secondValue < firstValue)
            {
                (firstValue, secondValue) = (secondValue, firstValue);
            }

            int days;
            if (excludeWeekends)
            {
                // This count comes from DateTimeHelper.GetDaysDifferenceWithoutWeekends. If the
                // first day is a weekend and excludeFirstDay is set, the increment here and the
                // decrement below cancel out, leaving the count unchanged.
                days = DateTimeHelper.GetDaysDifferenceWithoutWeekends(firstValue, secondValue);
                if (excludeFirstDay && (firstValue.DayOfWeek == DayOfWeek.Saturday || firstValue.DayOfWeek == DayOfWeek.Sunday))
                {
                    days++;
                }
            }
            else
            {
                // This is an inclusive count: two values on the same day give 1. The cast
                // truncates partial days, so values 1.5 days apart give 1 + 1 = 2.
                days = Math.Abs((int)(firstValue - secondValue).TotalDays) + 1;
            }

            // The days > 0 guard stops the first-day exclusion from producing a negative count.
            if (excludeFirstDay && days > 0)
            {
                days--;
            }

            string resultValue = FormatDateTime(days);
            if (fieldType == "DateAndTime")
            {
                // For DateAndTime, one day is dropped and the time-of-day gap is added instead. If
                // the earlier value's clock time is later, the gap wraps past midnight. Example:
                // first at 18:00, second at 09:00 gives 9h, which becomes 24h − 9h = 15h. First at
                // 09:00 and second at 18:00 two days later gives 3 inclusive days, then 2, so the
                // result is "2 days, 9 hours, 0 minutes".
                days--;
                long ticks = (firstValue.TimeOfDay.Ticks - secondValue.TimeOfDay.Ticks);
                if (ticks > 0)
                {
                    ticks = -ticks + TimeSpan.TicksPerDay;
                }
                else
                {
                    ticks = -ticks;
                }

                var timeDiff = new TimeSpan(ticks);
                // Only hours and minutes are reported, so seconds are dropped. Zero values still
                // print, for example "0 minutes".
                resultValue = FormatDateTime(days, timeDiff.Hours, timeDiff.Minutes);
            }

            result = resultValue;
            return true;
        }

        if (fieldType == "Time")
        {
            // For Time, dates are ignored and the absolute clock-time gap is used. Example: 22:00
            // and 01:00 give "21 hours, 0 minutes", with no wrap past midnight.
            var ticks = Math.Abs(firstValue.TimeOfDay.Ticks - secondValue.TimeOfDay.Ticks);
            var timeDiff = new TimeSpan(ticks);
            string resultValue = FormatDateTime(null, timeDiff.Hours, timeDiff.Minutes);

            result = resultValue;
            return true;
        }

        return false;
    }

    private static string? FormatDateTimeValue(int? value, string name)
    {
        if (!value.HasValue)
        {
            return null;
        }

        // Any value except exactly 1 gets an "s", so 0 prints as "0 days". A null value yields
        // null, which FormatDateTime then drops.
        return $"{value.Value} {name}{(value.Value == 1 ? null : "s")}";
    }

    private static string FormatDateTime(
        int? days,
        int? hours = null,
        int? minutes = null)
    {
        var list = new List<string?>
        {
            FormatDateTimeValue(days, "day"),
            FormatDateTimeValue(hours, "hour"),
            FormatDateTimeValue(minutes, "minute")
        };

        // Null parts are filtered out, so a Time result has no days part and a Date result is only
        // the days part.
        return string.Join(", ", list.Where(p => !string.IsNullOrEmpty(p)));
    }

    /// <summary>
    /// Calculates the formula value based on the given formula text.
    /// </summary>
    /// <param name="formulaText">The formula text to calculate the value for.</param>
    /// <returns>The calculated formula value.</returns>
    public static string? CalculateFormulaValue(string? formulaText)
    {
        // Text that is empty, lacks a leading "=", or matches none of the patterns is returned
        // unchanged, "=" included.
        if (!string.IsNullOrEmpty(formulaText) && formulaText.StartsWith("="))
        {
            var text = formulaText[1..];
            var excludeFirstDay = false;
            var excludeWeekends = false;
            var hasNext = true;
            // Each pass strips one Exclude wrapper and records its flag. When neither wrapper
            // matches, the pass tries the two Today shapes. If those fail too, the loop ends.
            while (hasNext)
            {
                var parsedParts = ParseFormulaPattern(text!, "^ExcludeFirstDay\\((.+)\\)$");
                if (parsedParts.Count != 0)
                {
                    // Index 1 is the first capture group, because ParseFormulaPattern puts the
                    // whole match at index 0.
                    text = parsedParts[1];
                    excludeFirstDay = true;
                }
                else
                {
                    parsedParts = ParseFormulaPattern(text!, "^ExcludeWeekends\\((.+)\\)$");
                    if (parsedParts.Count != 0)
                    {
                        text = parsedParts[1];
                        excludeWeekends = true;
                    }
                    else
                    {
                        parsedParts = ParseFormulaPattern(text!, @"^Today\((.+)\)\-\((.+)\)$");
                        if (parsedParts.Count != 0)
                        {
                            var isTodayFirst = true;
                            // In this shape, group 1 is the time zone and group 2 is the value, so
                            // the arguments are swapped to match ParseFormulaValue's
                            // value-then-zone order.
                            return ParseFormulaValue(parsedParts[2], parsedParts[1], excludeWeekends, excludeFirstDay, isTodayFirst);
                        }

                        parsedParts = ParseFormulaPattern(text!, @"^\((.+)\)\-Today\((.+)\)$");
                        if (parsedParts.Count != 0)
                        {
                            var isTodayFirst = false;
                            return ParseFormulaValue(parsedParts[1], parsedParts[2], excludeWeekends, excludeFirstDay, isTodayFirst);
                        }

                        hasNext = false;
                    }
                }
            }
        }

        return formulaText;
    }

    /// <summary>
    /// Returns an empty list when there is no match. Otherwise the list holds the whole match
    /// followed by each capture group in order.
    /// </summary>
    private static List<string> ParseFormulaPattern(string text, string pattern)
    {
        var parsedParts = new List<string>();
        var regex = Regex.Match(text, pattern);
        if (regex.Success)
        {
            foreach (Group group in regex.Groups)
            {
                parsedParts.Add(group.Value);
            }
        }

        return parsedParts;
    }

    private static string? ParseFormulaValue(
        string value,
        string timeZone,
        bool excludeWeekends,
        bool excludeFirstDay,
        bool isTodayFirst)
    {
        if (!string.IsNullOrEmpty(value))
        {
            string? fieldType = null;
            var dateFormat = DateFormat;
            var timeFormat = TimeFormat;
            // The field type is inferred from whichever exact invariant format the value matches.
            // A value matching none of them leaves fieldType null, and the method returns null.
            if (DateTime.TryParseExact(value, dateFormat + "T" + timeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsedValue))
            {
                fieldType = "DateAndTime";
            }
            else if (DateTime.TryParseExact(value, dateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedValue))
            {
                fieldType = "Date";
            }
            else if (DateTime.TryParseExact(value, timeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsedValue))
            {
                fieldType = "Time";
            }

            if (!string.IsNullOrEmpty(fieldType))
            {
                // GetToday returns the current corrected moment in that zone, including the time
                // of day. The Time and DateAndTime branches use that time of day.
                var today = DateTimeHelper.GetToday(timeZone);
                DateTime firstValue, secondValue;
                // The Date branches reorder their inputs and the Time branch takes an absolute
                // value, so this order does not change the result.
                if (isTodayFirst)
                {
                    firstValue = today;
                    secondValue = parsedValue;
                }
                else
                {
                    firstValue = parsedValue;
                    secondValue = today;
                }

                if (CalculateValue(fieldType, firstValue, secondValue, excludeWeekends, excludeFirstDay, out string? operationResult))
                {
                    return operationResult;
                }
            }
        }

        return null;
    }
}
