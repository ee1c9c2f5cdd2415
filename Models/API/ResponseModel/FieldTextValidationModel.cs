/*
 * Optional minimum and maximum text length for a text field.
 */
namespace MitaNex.Mobile.Models.API.ResponseModel;

public class FieldTextValidationModel : BaseResponseModel
{
    public int? MinLength { get; set; }

    public int? MaxLength { get; set; }
}
