/*
 * Optional maximum length for a video field.
 */
namespace MitaNex.Mobile.Models.API.ResponseModel;

public class FieldVideoValidationModel : BaseResponseModel
{
    public int? MaxLength { get; set; }
}
