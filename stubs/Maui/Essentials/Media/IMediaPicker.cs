// Stand-in for MAUI Essentials: IMediaPicker.
using Microsoft.Maui.Storage;

namespace Microsoft.Maui.Media;

public interface IMediaPicker
{
    bool IsCaptureSupported { get; }

    Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null);

    Task<List<FileResult>> PickPhotosAsync(MediaPickerOptions options = null);

    Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null);

    Task<FileResult> PickVideoAsync(MediaPickerOptions options = null);

    Task<FileResult> CaptureVideoAsync(MediaPickerOptions options = null);
}
