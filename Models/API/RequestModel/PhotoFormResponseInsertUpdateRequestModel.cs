namespace MitaNex.Mobile.Models.API.RequestModel;

/// <summary>
/// Defines a photo field response giving the photo count and the reference IDs of deleted photos.
/// </summary>
public class PhotoFormResponseInsertUpdateRequestModel : BaseFormResponseInsertUpdateRequestModel
{
    public int PhotoCount { get; set; }

    public List<Guid> DeletedPhotoReferenceIds { get; set; }
}
