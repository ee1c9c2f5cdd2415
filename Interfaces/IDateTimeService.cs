/*
 * Defines a service that returns the current time zone as a string.
 */
namespace MitaNex.Mobile.Interfaces
{
    public interface IDateTimeService
    {
        string GetCurrentTimeZone();
    }
}
