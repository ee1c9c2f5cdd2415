// Stand-in for MAUI Essentials: Share. The request goes to "the share sheet": recorded in HeadlessDevice.SharedItems.
using Microsoft.Maui.Devices;

namespace Microsoft.Maui.ApplicationModel.DataTransfer;

public static class Share
{
    public static IShare Default { get; } = new HeadlessShare();

    private sealed class HeadlessShare : IShare
    {
        public Task RequestAsync(ShareFileRequest request)
        {
            ArgumentNullException.ThrowIfNull(request);
            if (request.File == null)
            {
                throw new ArgumentException("A file share request needs a file.", nameof(request));
            }
            if (!System.IO.File.Exists(request.File.FullPath))
            {
                throw new FileNotFoundException("The file to share does not exist.", request.File.FullPath);
            }
            // Records the request and completes at once, where MAUI opens the platform's share
            // sheet.
            HeadlessDevice.RecordShare(request);
            return Task.CompletedTask;
        }
    }
}
