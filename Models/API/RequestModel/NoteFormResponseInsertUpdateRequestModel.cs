namespace MitaNex.Mobile.Models.API.RequestModel;

/// <summary>
/// Defines a form response request carrying a note field's text.
/// </summary>
public class NoteFormResponseInsertUpdateRequestModel : BaseFormResponseInsertUpdateRequestModel
{
    public string NoteValue { get; set; }
}
