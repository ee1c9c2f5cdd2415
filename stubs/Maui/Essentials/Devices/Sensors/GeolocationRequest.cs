// Stand-in for MAUI Essentials: GeolocationRequest, how good and how quick a single fix must be.
namespace Microsoft.Maui.Devices.Sensors;

public class GeolocationRequest
{
    public GeolocationRequest()
    {
    }

    public GeolocationRequest(GeolocationAccuracy accuracy)
    {
        DesiredAccuracy = accuracy;
    }

    public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
    {
        DesiredAccuracy = accuracy;
        Timeout = timeout;
    }

    public GeolocationAccuracy DesiredAccuracy { get; set; } = GeolocationAccuracy.Default;

    public TimeSpan Timeout { get; set; }
}
