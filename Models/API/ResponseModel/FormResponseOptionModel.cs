/*
 * Pairs an option reference ID with its value text.
 */
namespace MitaNex.Mobile.Models.API.ResponseModel;

public class FormResponseOptionModel : BaseResponseModel
{
    public Guid OptionReferenceId { get; set; }

    public string OptionValue { get; set; }
}
