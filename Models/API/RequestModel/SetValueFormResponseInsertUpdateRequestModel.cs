namespace MitaNex.Mobile.Models.API.RequestModel;

/// <summary>
/// Defines a form response request naming the chosen set-value option and its value.
/// </summary>
public class SetValueFormResponseInsertUpdateRequestModel : BaseFormResponseInsertUpdateRequestModel
{
    public Guid SetValueOptionReferenceId { get; set; }

    public string SetValueOptionValue { get; set; }
}
