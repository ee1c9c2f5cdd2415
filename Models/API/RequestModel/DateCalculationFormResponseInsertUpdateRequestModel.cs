/*
 * Defines a form response request carrying a date calculation result as text.
 */
namespace MitaNex.Mobile.Models.API.RequestModel;

public class DateCalculationFormResponseInsertUpdateRequestModel : BaseFormResponseInsertUpdateRequestModel
{
    public string Value { get; set; }
}
