/*
 * Pairs a user ID with an app ID; the app ID is a string here, not an int.
 */
namespace MitaNex.Mobile.Models.API.ResponseModel;

public class AppUserPermissionModel : BaseResponseModel
{
    public string AppId { get; set; }

    public int UserId { get; set; }
}
