/*
 * Optional day offsets that bound a date field before and after; either one may be null.
 */
namespace MitaNex.Mobile.Models.API.ResponseModel;

public class FieldDateValidationModel : BaseResponseModel
{
    public int? AfterOffsetInDays { get; set; }

    public int? BeforeOffsetInDays { get; set; }
}
