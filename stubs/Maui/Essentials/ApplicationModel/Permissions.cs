// Stand-in for MAUI Essentials: Permissions. The headless device has granted the app every permission it declares.
namespace Microsoft.Maui.ApplicationModel;

public static class Permissions
{
    public static Task<PermissionStatus> CheckStatusAsync<TPermission>()
        where TPermission : BasePermission, new()
    {
        return new TPermission().CheckStatusAsync();
    }

    public static Task<PermissionStatus> RequestAsync<TPermission>()
        where TPermission : BasePermission, new()
    {
        return new TPermission().RequestAsync();
    }

    public abstract class BasePermission
    {
        /// <summary>
        /// The base check gives Granted without a prompt here, whereas MAUI asks the platform and
        /// can return Denied.
        /// </summary>
        public virtual Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(PermissionStatus.Granted);

        public virtual Task<PermissionStatus> RequestAsync() => CheckStatusAsync();
    }

    public class Camera : BasePermission
    {
    }

    public class LocationWhenInUse : BasePermission
    {
    }

    public class StorageRead : BasePermission
    {
    }

    public class StorageWrite : BasePermission
    {
    }

    public class Photos : BasePermission
    {
    }

    public class Media : BasePermission
    {
    }
}
