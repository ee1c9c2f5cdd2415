/*
 * SQLite row for a user, keyed by UserId. Unlike AppUserModel, it has no deletion flag.
 */
using SQLite;

namespace MitaNex.Mobile.Models.Database;

public class AppUser
{
    [PrimaryKey]
    public int UserId { get; set; }

    public string UserName { get; set; }

    public string Firstname { get; set; }

    public string Surname { get; set; }

    public DateTime? LastModifiedInUTC { get; set; }
}
