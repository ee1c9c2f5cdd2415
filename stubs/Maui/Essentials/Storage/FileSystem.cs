// Stand-in for MAUI Essentials: FileSystem, the app's folders under the storage root (MITANEX_HOME).
namespace Microsoft.Maui.Storage;

public static class FileSystem
{
    public static IFileSystem Current { get; } = new HeadlessFileSystem();

    public static string AppDataDirectory => HeadlessStorage.AppDataDirectory;

    public static string CacheDirectory => HeadlessStorage.CacheDirectory;

    private sealed class HeadlessFileSystem : IFileSystem
    {
        public string AppDataDirectory => HeadlessStorage.AppDataDirectory;

        public string CacheDirectory => HeadlessStorage.CacheDirectory;
    }
}
