/*
 * Defines a form response request carrying a date-and-time field's value.
 */
namespace MitaNex.Mobile.Models.API.RequestModel;

public class DateTimeFormResponseInsertUpdateRequestModel : BaseFormResponseInsertUpdateRequestModel
{
    public DateTime DateTimeValue { get; set; }
}
