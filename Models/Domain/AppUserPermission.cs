/*
 * Pairs a user ID with the Guid reference of a form.
 */
namespace MitaNex.Mobile.Models.Domain;

public class AppUserPermission
{
    public int UserId { get; set; }

    public Guid FormReferenceId { get; set; }
}
