namespace MitaNex.Mobile.Models.API.RequestModel;

/// <summary>
/// Defines a form response request carrying a number field's decimal value.
/// </summary>
public class NumberFormRepsonseInsertUpdateRequestModel : BaseFormResponseInsertUpdateRequestModel
{
    public decimal NumberValue { get; set; }
}
