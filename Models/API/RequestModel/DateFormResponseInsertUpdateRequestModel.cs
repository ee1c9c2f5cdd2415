/*
 * Defines a form response request carrying a date field's value.
 */
namespace MitaNex.Mobile.Models.API.RequestModel;

public class DateFormResponseInsertUpdateRequestModel : BaseFormResponseInsertUpdateRequestModel
{
    public DateTime DateValue { get; set; }
}
