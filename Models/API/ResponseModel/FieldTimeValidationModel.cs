/*
 * Optional initial time for a time picker, held as a TimeSpan.
 */
namespace MitaNex.Mobile.Models.API.ResponseModel;

public class FieldTimeValidationModel : BaseResponseModel
{
    public TimeSpan? TimePickerInitialTime { get; set; }
}
