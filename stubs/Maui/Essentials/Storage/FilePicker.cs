// Stand-in for MAUI Essentials: FilePicker. The document picker returns the next file the host queued
// (HeadlessDevice.QueuePickedFile), as the user would choose it on the device; none queued = cancelled.
using Microsoft.Maui.Devices;

namespace Microsoft.Maui.Storage;

public static class FilePicker
{
    public static IFilePicker Default { get; } = new HeadlessFilePicker();

    private sealed class HeadlessFilePicker : IFilePicker
    {
        public Task<FileResult> PickAsync(PickOptions options = null)
        {
            var path = HeadlessDevice.TakePickedFile();
            return Task.FromResult(path == null ? null : new FileResult(path));
        }
    }
}

public interface IFilePicker
{
    Task<FileResult> PickAsync(PickOptions options = null);
}

public class PickOptions
{
    public string PickerTitle { get; set; }

    public FilePickerFileType FileTypes { get; set; }
}

public class FilePickerFileType
{
    public static FilePickerFileType Pdf { get; } = new("application/pdf");

    private FilePickerFileType(string mimeType)
    {
        MimeType = mimeType;
    }

    public string MimeType { get; }
}
