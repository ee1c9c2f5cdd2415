// Stand-in for Microsoft.AppCenter.Crashes: Crashes.TrackError, recorded through AppCenter's log once the service is started.
namespace Microsoft.AppCenter.Crashes;

public static class Crashes
{
    /// <summary>
    /// Writes a log line instead of sending the error report to App Center, as the real SDK does.
    /// </summary>
    public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
    {
        ArgumentNullException.ThrowIfNull(exception);
        if (AppCenter.IsStarted(typeof(Crashes)))
        {
            AppCenter.Write($"error {exception.GetType().Name}: {exception.Message}{AppCenter.Describe(properties)}");
        }
    }
}
