/*
 * Contract for picking photos, returned asynchronously as a list of file results.
 */
namespace MitaNex.Mobile.Interfaces
{
    public interface IPhotoService
    {
        Task<List<FileResult>> PickPhotos();

    }
}
