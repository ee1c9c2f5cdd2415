// Stand-in for MAUI Essentials: PermissionStatus.
namespace Microsoft.Maui.ApplicationModel;

public enum PermissionStatus
{
    Unknown,
    Denied,
    Disabled,
    Granted,
    Restricted,
    Limited,
}
