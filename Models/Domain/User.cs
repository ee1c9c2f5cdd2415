/*
 * Holds a user's ID, name, token, password hash and logo URL, plus three permission flags.
 */
namespace MitaNex.Mobile.Models.Domain;

public class User
{
    public int UserID { get; set; }

    public string UserName { get; set; }

    public string UserToken { get; set; }

    public string PasswordHash { get; set; }

    public string LogoUrl { get; set; }

    public bool CanAssignAppsFromMobile { get; set; }

    public bool CanEditDeleteData { get; set; }

    public bool BypassStartOfDay { get; set; }
}
