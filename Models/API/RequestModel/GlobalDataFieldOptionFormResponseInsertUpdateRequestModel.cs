namespace MitaNex.Mobile.Models.API.RequestModel;

/// <summary>
/// Defines a global data field response: the chosen option IDs, each ID's value, and the linked app
/// submission references as one string.
/// </summary>
public class GlobalDataFieldOptionFormResponseInsertUpdateRequestModel : BaseFormResponseInsertUpdateRequestModel
{
    public List<Guid> GlobalDataFieldOptionReferenceIds { get; set; }

    public Dictionary<Guid, string> GlobalDataFieldOptions { get; set; }

    public string GlobalDataFieldLinkedAppSubmissionStaticReferences { get; set; }
}
