// Stand-in for MAUI Essentials: ConnectivityChangedEventArgs.
namespace Microsoft.Maui.Networking;

public class ConnectivityChangedEventArgs : EventArgs
{
    public ConnectivityChangedEventArgs(NetworkAccess access, IEnumerable<ConnectionProfile> connectionProfiles)
    {
        NetworkAccess = access;
        ConnectionProfiles = connectionProfiles;
    }

    public NetworkAccess NetworkAccess { get; }

    public IEnumerable<ConnectionProfile> ConnectionProfiles { get; }

    public override string ToString() => $"NetworkAccess: {NetworkAccess}, ConnectionProfiles: {string.Join(", ", ConnectionProfiles)}";
}
