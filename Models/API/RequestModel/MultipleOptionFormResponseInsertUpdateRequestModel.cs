namespace MitaNex.Mobile.Models.API.RequestModel;

/// <summary>
/// Defines a form response request listing the chosen option IDs and each option's value by ID.
/// </summary>
public class MultipleOptionFormResponseInsertUpdateRequestModel : BaseFormResponseInsertUpdateRequestModel
{
    public List<Guid> OptionReferenceIds { get; set; }

    public Dictionary<Guid, string> Options { get; set; }
}
