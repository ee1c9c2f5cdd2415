/*
 * Optional minimum, maximum and decimal-place settings for a number field; each one may be null.
 */
namespace MitaNex.Mobile.Models.API.ResponseModel;

public class FieldNumberValidationModel : BaseResponseModel
{
    public decimal? MinValue { get; set; }

    public decimal? MaxValue { get; set; }

    public int? SetDecimalPlaces { get; set; }
}
