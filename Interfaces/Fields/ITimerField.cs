/*
 * Contract for a timer field that only reports whether it holds a value.
 */
namespace MitaNex.Mobile.Interfaces.Fields;

internal interface ITimerField
{
    bool HasValue { get; }
}
