// Stand-in for MAUI Essentials: DeviceInfo, describing the headless Android device (a tablet when MITANEX_IDIOM=Tablet).
namespace Microsoft.Maui.Devices;

public static class DeviceInfo
{
    public static IDeviceInfo Current { get; } = new HeadlessDeviceInfo();

    public static string Model => Current.Model;

    public static string Manufacturer => Current.Manufacturer;

    public static string Name => Current.Name;

    public static string VersionString => Current.VersionString;

    public static Version Version => Current.Version;

    public static DevicePlatform Platform => Current.Platform;

    public static DeviceIdiom Idiom => Current.Idiom;

    public static DeviceType DeviceType => Current.DeviceType;

    internal static bool IsTablet =>
        string.Equals(Environment.GetEnvironmentVariable("MITANEX_IDIOM"), "Tablet", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Every value here is fixed apart from the tablet switch; MAUI reads them from the running
    /// device.
    /// </summary>
    private sealed class HeadlessDeviceInfo : IDeviceInfo
    {
        public string Model => IsTablet ? "Headless Tablet" : "Headless Phone";

        public string Manufacturer => "Headless";

        public string Name => IsTablet ? "headless-tablet" : "headless-phone";

        public string VersionString => "14";

        public Version Version => new(14, 0);

        public DevicePlatform Platform => DevicePlatform.Android;

        public DeviceIdiom Idiom => IsTablet ? DeviceIdiom.Tablet : DeviceIdiom.Phone;

        public DeviceType DeviceType => DeviceType.Virtual;
    }
}
