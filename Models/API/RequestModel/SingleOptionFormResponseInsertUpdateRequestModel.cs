namespace MitaNex.Mobile.Models.API.RequestModel;

/// <summary>
/// Defines a form response request with one chosen option's ID and value, plus the linked app
/// submission references as one string.
/// </summary>
public class SingleOptionFormResponseInsertUpdateRequestModel : BaseFormResponseInsertUpdateRequestModel
{
    public Guid OptionReferenceId { get; set; }

    public string OptionValue { get; set; }

    public string LinkedAppSubmissionStaticReferences { get; set; }
}
