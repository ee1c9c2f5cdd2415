/*
 * User entry for lists, equal to another only when ID, user name and display name all match.
 */
namespace MitaNex.Mobile.Models.Domain;

public class AppUserListItem : IEquatable<AppUserListItem>
{
    public int UserId { get; set; }

    public string UserName { get; set; }

    public string DisplayName { get; set; }

    public bool Equals(AppUserListItem other)
    {
        return other is not null
            && UserId == other.UserId
            && UserName == other.UserName
            && DisplayName == other.DisplayName;
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as AppUserListItem);
    }

    public override int GetHashCode()
    {
        // Hashes the ID alone; equal entries always share an ID, so they always share a hash,
        // while entries with the same ID but different names are unequal.
        return UserId.GetHashCode();
    }
}
