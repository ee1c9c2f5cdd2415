/*
 * Wraps an operator as a single reference string; RuleModel uses it as the type of its
 * OperatorType property.
 */
namespace MitaNex.Mobile.Models.API.ResponseModel;

public class OperatorTypeModel : BaseResponseModel
{
    public string Reference { get; set; }
}
