// Stand-in for MAUI Essentials: FileBase, a file on the device handed between the app and the system.
namespace Microsoft.Maui.Storage;

public class FileBase
{
    /// <summary>
    /// A fixed table stands in for the platform's MIME lookup, so other extensions get
    /// application/octet-stream, where MAUI asks the operating system.
    /// </summary>
    private static readonly Dictionary<string, string> _contentTypes = new(StringComparer.OrdinalIgnoreCase)
    {
        [".jpg"] = "image/jpeg",
        [".jpeg"] = "image/jpeg",
        [".png"] = "image/png",
        [".gif"] = "image/gif",
        [".webp"] = "image/webp",
        [".heic"] = "image/heic",
        [".mp4"] = "video/mp4",
        [".mov"] = "video/quicktime",
        [".3gp"] = "video/3gpp",
        [".pdf"] = "application/pdf",
        [".zip"] = "application/zip",
        [".json"] = "application/json",
        [".txt"] = "text/plain",
        [".csv"] = "text/csv",
        [".html"] = "text/html",
        [".htm"] = "text/html",
    };

    public FileBase(string fullPath)
        : this(fullPath, null)
    {
    }

    public FileBase(string fullPath, string contentType)
    {
        ArgumentException.ThrowIfNullOrEmpty(fullPath);
        FullPath = fullPath;
        ContentType = contentType ?? ContentTypeOf(fullPath);
    }

    public string FullPath { get; }

    public string ContentType { get; set; }

    public string FileName => Path.GetFileName(FullPath);

    public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));

    private static string ContentTypeOf(string path)
    {
        return _contentTypes.TryGetValue(Path.GetExtension(path), out var type) ? type : "application/octet-stream";
    }
}
