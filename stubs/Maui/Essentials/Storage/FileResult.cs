// Stand-in for MAUI Essentials: FileResult, a file the user picked or captured.
namespace Microsoft.Maui.Storage;

public class FileResult : FileBase
{
    public FileResult(string fullPath)
        : base(fullPath)
    {
    }

    public FileResult(string fullPath, string contentType)
        : base(fullPath, contentType)
    {
    }
}
