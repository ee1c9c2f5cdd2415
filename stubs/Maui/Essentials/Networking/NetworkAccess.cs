// Stand-in for MAUI Essentials: NetworkAccess and ConnectionProfile.
namespace Microsoft.Maui.Networking;

public enum NetworkAccess
{
    Unknown,
    None,
    Local,
    ConstrainedInternet,
    Internet,
}

public enum ConnectionProfile
{
    Unknown,
    Bluetooth,
    Cellular,
    Ethernet,
    WiFi,
}
