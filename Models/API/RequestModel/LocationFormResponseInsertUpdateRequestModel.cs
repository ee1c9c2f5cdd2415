namespace MitaNex.Mobile.Models.API.RequestModel;

/// <summary>
/// Defines a form response request carrying a location as decimal latitude and longitude.
/// </summary>
public class LocationFormResponseInsertUpdateRequestModel : BaseFormResponseInsertUpdateRequestModel
{
    public decimal LatitudeValue { get; set; }

    public decimal LongitudeValue { get; set; }
}
