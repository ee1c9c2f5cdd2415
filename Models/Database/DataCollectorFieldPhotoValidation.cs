/*
 * Stores a field's optional photo count limits through the shared validation base.
 */
using MitaNex.Mobile.Models.Database.Base;

namespace MitaNex.Mobile.Models.Database;

public class DataCollectorFieldPhotoValidation : DataCollectorFieldValidationBase
{
    public int? MinPhotos { get; set; }

    public int? MaxPhotos { get; set; }
}
