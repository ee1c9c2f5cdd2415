/*
 * Drops seconds and smaller units, so 1:02:45.5 becomes 1:02:00.
 */
namespace MitaNex.Mobile.Extensions;

public static class TimeSpanExtensions
{
    public static TimeSpan TrimSeconds(this TimeSpan value)
    {
        return TimeSpan.FromTicks(value.Ticks - value.Ticks % TimeSpan.TicksPerMinute);
    }
}
