using MitaNex.Mobile.Interfaces;

namespace MitaNex.Mobile.Services;

public class SystemUptimeService : ISystemUptimeService
{
    /// <summary>
    /// Milliseconds since the device started, which the device clock's changes do not affect.
    /// </summary>
    public double GetSystemUptime()
    {
        // A 64-bit count, so unlike TickCount it does not wrap after about 24.9 days.
        return Environment.TickCount64;
    }
}
