/*
 * Marks one document, identified by its reference ID, as a favourite.
 */
namespace MitaNex.Mobile.Models.API.ResponseModel;

public class DocumentFavouriteModel : BaseResponseModel
{
    public Guid DocumentReferenceId { get; set; }
}
