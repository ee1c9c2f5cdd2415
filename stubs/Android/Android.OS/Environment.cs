// Stand-in for Android.OS.Environment: the standard folder names and the device's storage root.
namespace Android.OS;

public static class Environment
{
    public static string DirectoryPictures => "Pictures";

    /// <summary>
    /// Not part of Android's Environment; the device root comes from MITANEX_HOME or ~/.mitanex.
    /// </summary>
    internal static string StorageRoot
    {
        get
        {
            var home = System.Environment.GetEnvironmentVariable("MITANEX_HOME");

            if (string.IsNullOrEmpty(home))
            {
                home = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), ".mitanex");
            }

            return Path.GetFullPath(home);
        }
    }
}
