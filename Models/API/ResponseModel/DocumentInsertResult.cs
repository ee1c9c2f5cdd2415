/*
 * Outcome of a document insert, reduced to a single success flag.
 */
namespace MitaNex.Mobile.Models.API.ResponseModel;

public class DocumentInsertResult : BaseResponseModel
{
    public bool Success { get; set; }
}
