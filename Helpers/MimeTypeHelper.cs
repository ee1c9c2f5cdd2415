/*
 * Maps a file suffix to a MIME type from a fixed table, ignoring case, spaces and leading dots.
 */
namespace MitaNex.Mobile.Helpers;

public static class MimeTypeHelper
{
    private static readonly Dictionary<string, string> _mimeTypes = new(StringComparer.OrdinalIgnoreCase)
    {
        ["png"] = "image/png",
        ["jpg"] = "image/jpeg",
        ["jpeg"] = "image/jpeg",
        ["gif"] = "image/gif",
        ["bmp"] = "image/bmp",
        ["heic"] = "image/heic",
        ["mp4"] = "video/mp4",
        ["mov"] = "video/quicktime",
        ["3gp"] = "video/3gpp",
        ["pdf"] = "application/pdf",
        ["txt"] = "text/plain",
        ["zip"] = "application/zip"
    };

    public static string GetMimeType(string suffix)
    {
        // For example, " .JPG" becomes "JPG" and matches image/jpeg; null becomes empty text.
        string key = suffix?.Trim().TrimStart('.') ?? string.Empty;
        // Unknown suffixes fall back to application/octet-stream.
        return _mimeTypes.TryGetValue(key, out string mimeType) ? mimeType : "application/octet-stream";
    }
}
