/*
 * Defines a form response request carrying a calculation field's decimal result.
 */
namespace MitaNex.Mobile.Models.API.RequestModel;

public class CalculationFormResponseInsertUpdateRequestModel : BaseFormResponseInsertUpdateRequestModel
{
    public decimal CalculationValue { get; set; }
}
