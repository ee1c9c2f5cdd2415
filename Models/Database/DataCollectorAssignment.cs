/*
 * SQLite row recording a data collector assignment, optionally to a user, with the time it was
 * added and a flag marking the assignment for removal.
 */
using SQLite;

namespace MitaNex.Mobile.Models.Database;

public class DataCollectorAssignment
{
    [PrimaryKey]
    public string UniqueKey { get; set; }

    public int DataCollectorId { get; set; }

    public int? AssignToUserId { get; set; }

    public DateTime DateTimeAdded { get; set; }

    public bool RemoveAssignment { get; set; }
}
