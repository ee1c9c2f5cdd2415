/*
 * Touch event phases, implicitly numbered from 0 for Entered through 5 for Cancelled.
 */
namespace MitaNex.Mobile.Enums;

public enum TouchActionType
{
    Entered,
    Pressed,
    Moved,
    Released,
    Exited,
    Cancelled,
}
