// Stand-in for MAUI Essentials: DeviceDisplay, the headless device's screen (nothing is drawn on it).
namespace Microsoft.Maui.Devices;

public static class DeviceDisplay
{
    public static IDeviceDisplay Current { get; } = new HeadlessDisplay();

    public static bool KeepScreenOn
    {
        get => Current.KeepScreenOn;
        set => Current.KeepScreenOn = value;
    }

    public static DisplayInfo MainDisplayInfo => Current.MainDisplayInfo;

    private sealed class HeadlessDisplay : IDeviceDisplay
    {
        public bool KeepScreenOn { get; set; }

        /// <summary>
        /// Fixed sizes by idiom here; MAUI reads the real screen's metrics.
        /// </summary>
        public DisplayInfo MainDisplayInfo => DeviceInfo.IsTablet
            ? new DisplayInfo(1600, 2560, 2.0, DisplayOrientation.Portrait)
            : new DisplayInfo(1080, 1920, 2.75, DisplayOrientation.Portrait);
    }
}
