/*
 * Extends MessageResponse with an optional minimum password length.
 */
namespace MitaNex.Mobile.Models.API.ResponseModel;

public class ResetPasswordResponse : MessageResponse
{
    public int? MinimumPasswordLength { get; set; }
}
