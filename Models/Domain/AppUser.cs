/*
 * Plain user record with user name, first and last names, a deleted flag and an optional UTC
 * last-modified time.
 */
namespace MitaNex.Mobile.Models.Domain;

public class AppUser
{
    public int UserId { get; set; }

    public string UserName { get; set; }

    public string Firstname { get; set; }

    public string Surname { get; set; }

    public bool IsDeleted { get; set; }

    public DateTime? LastModifiedInUTC { get; set; }
}
