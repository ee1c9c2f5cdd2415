// Stand-in for MAUI Essentials: GeolocationListeningRequest, how often and how well to report while listening.
namespace Microsoft.Maui.Devices.Sensors;

public class GeolocationListeningRequest
{
    public GeolocationListeningRequest()
    {
    }

    public GeolocationListeningRequest(GeolocationAccuracy accuracy)
    {
        DesiredAccuracy = accuracy;
    }

    public GeolocationListeningRequest(GeolocationAccuracy accuracy, TimeSpan minimumTime)
    {
        DesiredAccuracy = accuracy;
        MinimumTime = minimumTime;
    }

    public GeolocationAccuracy DesiredAccuracy { get; set; } = GeolocationAccuracy.Default;

    public TimeSpan MinimumTime { get; set; } = TimeSpan.FromSeconds(1);
}
