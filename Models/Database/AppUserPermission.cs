/*
 * SQLite row linking a form reference to a user. Both columns are indexed so lookups work quickly
 * from either side.
 */
using SQLite;

namespace MitaNex.Mobile.Models.Database;

public class AppUserPermission
{
    [PrimaryKey]
    public string UniqueKey { get; set; }

    [Indexed]
    public string FormReferenceId { get; set; }

    [Indexed]
    public int UserId { get; set; }
}
