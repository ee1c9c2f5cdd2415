// Stand-in for MAUI Essentials: IFileSystem.
namespace Microsoft.Maui.Storage;

public interface IFileSystem
{
    string AppDataDirectory { get; }

    string CacheDirectory { get; }
}
