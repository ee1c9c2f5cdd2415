// Stand-in for Syncfusion.Licensing: SyncfusionLicenseProvider. Registering a licence only counts the call; no key is kept
// and nothing is unlocked by it.
namespace Syncfusion.Licensing;

public static class SyncfusionLicenseProvider
{
    private static int _registrations;

    public static int RegistrationCount => _registrations;

    public static void RegisterLicense(string licenseKey)
    {
        Interlocked.Increment(ref _registrations);
    }
}
