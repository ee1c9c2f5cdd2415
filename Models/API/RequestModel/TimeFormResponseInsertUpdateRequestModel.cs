namespace MitaNex.Mobile.Models.API.RequestModel;

/// <summary>
/// Defines a form response request carrying a time field's value as a DateTime.
/// </summary>
public class TimeFormResponseInsertUpdateRequestModel : BaseFormResponseInsertUpdateRequestModel
{
    public DateTime TimeValue { get; set; }
}
