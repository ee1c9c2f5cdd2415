/*
 * Contract for a date field with an optional value and its last-change time.
 */
namespace MitaNex.Mobile.Interfaces.Fields;

internal interface IDateField
{
    bool HasValue { get; }
    DateTime? Value { get; }
    DateTime LastChanged { get; }
}
