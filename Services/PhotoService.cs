/*
 * Lets the user pick several photos from the library. A null result, null entries and any logged
 * error all give an empty or shorter list, and the result is never null.
 */
using MitaNex.Mobile.Diagnostics;
using MitaNex.Mobile.Interfaces;
using MitaNex.Mobile.Resources.Translations;

namespace MitaNex.Mobile.Services;

public class PhotoService : IPhotoService
{
    public async Task<List<FileResult>> PickPhotos()
    {
        try
        {
            var photos = await MediaPicker.Default.PickPhotosAsync(new MediaPickerOptions { Title = AppResources.Photo_ChooseLibrary });
            return photos?.Where(p => p != null).ToList() ?? new List<FileResult>();
        }
        catch (Exception ex)
        {
            Logging.LogException(ex);
            return new List<FileResult>();
        }
    }
}
