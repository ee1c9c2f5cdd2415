// Stand-in for the Android app sandbox: the folder the headless device keeps the app's files in.
namespace Microsoft.Maui.Storage;

/// <summary>
/// The storage root is read from MITANEX_HOME on every call (else ~/.mitanex), so a change of the setting
/// between runs takes effect at the next use.
/// </summary>
internal static class HeadlessStorage
{
    public static string Root => Ensure(ReadRoot());

    public static string AppDataDirectory => Ensure(Path.Combine(ReadRoot(), "data"));

    public static string CacheDirectory => Ensure(Path.Combine(ReadRoot(), "cache"));

    public static string PathOf(string fileName) => Path.Combine(Root, fileName);

    private static string ReadRoot()
    {
        var home = Environment.GetEnvironmentVariable("MITANEX_HOME");
        if (string.IsNullOrEmpty(home))
        {
            home = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".mitanex");
        }
        return Path.GetFullPath(home);
    }

    private static string Ensure(string folder)
    {
        Directory.CreateDirectory(folder);
        return folder;
    }
}
