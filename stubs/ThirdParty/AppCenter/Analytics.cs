// Stand-in for Microsoft.AppCenter.Analytics: Analytics.TrackEvent, recorded through AppCenter's log once the service is started.
namespace Microsoft.AppCenter.Analytics;

public static class Analytics
{
    /// <summary>
    /// Writes a log line once the service is started instead of sending the event to App Center, as
    /// the real SDK does.
    /// </summary>
    public static void TrackEvent(string name, IDictionary<string, string> properties = null)
    {
        if (AppCenter.IsStarted(typeof(Analytics)))
        {
            AppCenter.Write($"event {name}{AppCenter.Describe(properties)}");
        }
    }
}
