/*
 * Chooses date only, time only, or both, with implicit values 0 to 2.
 */
namespace MitaNex.Mobile.Enums;

public enum DateTimeMode
{
    DateOnly,
    TimeOnly,
    DateAndTime
}
