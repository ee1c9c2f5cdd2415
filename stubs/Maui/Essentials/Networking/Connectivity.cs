// Stand-in for MAUI Essentials: Connectivity. The headless device is on Wi-Fi with internet until the host takes it offline.
using Microsoft.Maui.Devices;

namespace Microsoft.Maui.Networking;

public static class Connectivity
{
    private static volatile NetworkAccess _networkAccess = NetworkAccess.Internet;

    public static NetworkAccess NetworkAccess => _networkAccess;

    public static IEnumerable<ConnectionProfile> ConnectionProfiles =>
        _networkAccess == NetworkAccess.None ? Array.Empty<ConnectionProfile>() : new[] { ConnectionProfile.WiFi };

    public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

    /// <summary>Sets the device's network access (the host or a test going offline or back online).</summary>
    public static void SetNetworkAccess(NetworkAccess access)
    {
        if (_networkAccess == access)
        {
            return;
        }
        _networkAccess = access;
        var args = new ConnectivityChangedEventArgs(access, ConnectionProfiles.ToArray());
        HeadlessDevice.Raise(() => ConnectivityChanged?.Invoke(null, args));
    }
}
