/*
 * Contract for a numeric field with a presence flag and an optional decimal value.
 */
namespace MitaNex.Mobile.Interfaces.Fields;

internal interface INumericField
{
    bool HasValue { get; }
    decimal? Value { get; }
}
