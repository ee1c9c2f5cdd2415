/*
 * sqlite-net row linking a distributor ID to an optional user ID, with the time added and a
 * removal flag.
 */
using SQLite;

namespace MitaNex.Mobile.Models.Database;

public class DocumentDistributorAssignment
{
    [PrimaryKey]
    public string UniqueKey { get; set; }

    public int DocumentDistributorId { get; set; }

    public int? AssignToUserId { get; set; }

    public DateTime DateTimeAdded { get; set; }

    public bool RemoveAssignment { get; set; }
}
