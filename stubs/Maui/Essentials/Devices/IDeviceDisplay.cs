// Stand-in for MAUI Essentials: IDeviceDisplay.
namespace Microsoft.Maui.Devices;

/// <summary>
/// MAUI's IDeviceDisplay also raises MainDisplayInfoChanged; this one has no event.
/// </summary>
public interface IDeviceDisplay
{
    bool KeepScreenOn { get; set; }

    DisplayInfo MainDisplayInfo { get; }
}
