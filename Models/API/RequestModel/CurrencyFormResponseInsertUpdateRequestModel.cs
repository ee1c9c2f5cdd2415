/*
 * Defines a form response request carrying a currency field's decimal amount.
 */
namespace MitaNex.Mobile.Models.API.RequestModel;

public class CurrencyFormResponseInsertUpdateRequestModel : BaseFormResponseInsertUpdateRequestModel
{
    public decimal CurrencyValue { get; set; }
}
