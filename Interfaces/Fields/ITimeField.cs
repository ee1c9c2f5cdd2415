/*
 * Contract for a time field with a presence flag and an optional TimeSpan value.
 */
namespace MitaNex.Mobile.Interfaces.Fields;

internal interface ITimeField
{
    bool HasValue { get; }
    TimeSpan? Value { get; }
}
