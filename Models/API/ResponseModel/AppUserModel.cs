/*
 * Describes one user in a response, including a deletion flag and an optional UTC modification
 * time.
 */
namespace MitaNex.Mobile.Models.API.ResponseModel;

public class AppUserModel : BaseResponseModel
{
    public int UserId { get; set; }

    public string Username { get; set; }

    public string FirstName { get; set; }

    public string Surname { get; set; }

    public bool IsDeleted { get; set; }

    public DateTime? LastModifiedInUTC { get; set; }
}
