// Stand-in for MAUI Essentials: GeolocationAccuracy.
namespace Microsoft.Maui.Devices.Sensors;

public enum GeolocationAccuracy
{
    Default,
    Lowest,
    Low,
    Medium,
    High,
    Best,
}
