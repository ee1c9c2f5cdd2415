/*
 * Contract for reading system uptime, returned as a double value.
 */
namespace MitaNex.Mobile.Interfaces;

public interface ISystemUptimeService
{
    double GetSystemUptime();
}
