// Stand-in for Android.Runtime.ResourceIdManager: resource ids here are fixed at build time, so there is nothing to update.
namespace Android.Runtime;

public static class ResourceIdManager
{
    public static void UpdateIdValues()
    {
    }
}
