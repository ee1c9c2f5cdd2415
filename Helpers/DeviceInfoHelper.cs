using MitaNex.Mobile.Diagnostics;

namespace MitaNex.Mobile.Helpers;

public static class DeviceInfoHelper
{
    /// <summary>
    /// Logs the device and app details locally, so that a support log shows what the user runs.
    /// </summary>
    public static void LogDeviceAndAppInfo(string context)
    {
        // The battery level shows as a whole percentage in the culture's format, so 0.5 shows as
        // 50. The entry goes only to the local log.
        LocalDiagnostics.LogEvent($"{context}: app {AppInfo.VersionString} ({AppInfo.BuildString}), " +
            $"{DeviceInfo.Current.Manufacturer} {DeviceInfo.Current.Model}, {DeviceInfo.Current.Platform} {DeviceInfo.Current.VersionString}, " +
            $"{DeviceInfo.Current.Idiom}, network {Connectivity.NetworkAccess}, battery {Battery.ChargeLevel:P0}");
    }
}
