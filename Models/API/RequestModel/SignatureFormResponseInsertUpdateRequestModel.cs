namespace MitaNex.Mobile.Models.API.RequestModel;

/// <summary>
/// Defines a form response request naming a file, flagged by IsSignature as a signature or not.
/// </summary>
public class SignatureFormResponseInsertUpdateRequestModel : BaseFormResponseInsertUpdateRequestModel
{
    public string FileName { get; set; }

    public bool IsSignature { get; set; }
}
