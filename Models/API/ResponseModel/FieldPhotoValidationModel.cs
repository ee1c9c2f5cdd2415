/*
 * Optional minimum and maximum photo counts for a photo field.
 */
namespace MitaNex.Mobile.Models.API.ResponseModel;

public class FieldPhotoValidationModel : BaseResponseModel
{
    public int? MinPhotos { get; set; }

    public int? MaxPhotos { get; set; }
}
