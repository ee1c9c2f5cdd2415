// Stand-in for MAUI Essentials: DeviceType.
namespace Microsoft.Maui.Devices;

public enum DeviceType
{
    Unknown,
    Physical,
    Virtual,
}
