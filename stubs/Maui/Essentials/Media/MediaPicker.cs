// Stand-in for MAUI Essentials: MediaPicker. The camera / gallery returns the files the host queued
// (HeadlessDevice.QueuePickedFile), copied into the cache folder as a camera app writes them; none queued = cancelled.
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

namespace Microsoft.Maui.Media;

public static class MediaPicker
{
    public static IMediaPicker Default { get; } = new HeadlessMediaPicker();

    private sealed class HeadlessMediaPicker : IMediaPicker
    {
        /// <summary>
        /// Always true here; MAUI reports whether the device can capture.
        /// </summary>
        public bool IsCaptureSupported => true;

        public Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null) => Task.FromResult(Next("IMG"));

        public Task<List<FileResult>> PickPhotosAsync(MediaPickerOptions options = null)
        {
            var results = new List<FileResult>();
            // Drains every queued file, ignoring the options; none queued gives an empty list.
            while (Next("IMG") is { } result)
            {
                results.Add(result);
            }
            return Task.FromResult(results);
        }

        public Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null) => Task.FromResult(Next("IMG"));

        public Task<FileResult> PickVideoAsync(MediaPickerOptions options = null) => Task.FromResult(Next("VID"));

        public Task<FileResult> CaptureVideoAsync(MediaPickerOptions options = null) => Task.FromResult(Next("VID"));

        private static FileResult Next(string prefix)
        {
            var source = HeadlessDevice.TakePickedFile();
            if (source == null)
            {
                return null;
            }
            var target = Path.Combine(
                FileSystem.CacheDirectory,
                $"{prefix}_{DateTime.Now:yyyyMMdd_HHmmss}_{Guid.NewGuid().ToString("N")[..8]}{Path.GetExtension(source)}");
            File.Copy(source, target);
            return new FileResult(target);
        }
    }
}
