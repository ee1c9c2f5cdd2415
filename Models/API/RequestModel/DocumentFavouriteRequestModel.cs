namespace MitaNex.Mobile.Models.API.RequestModel;

/// <summary>
/// Defines the request body naming a document by reference ID for a favourite change.
/// </summary>
public class DocumentFavouriteRequestModel
{
    public Guid DocumentReferenceId { get; set; }
}
