namespace MitaNex.Mobile.Models.API.RequestModel;

/// <summary>
/// Defines a form response request carrying a text field's value.
/// </summary>
public class TextFormResponseInsertUpdateRequestModel : BaseFormResponseInsertUpdateRequestModel
{
    public string TextValue { get; set; }
}
