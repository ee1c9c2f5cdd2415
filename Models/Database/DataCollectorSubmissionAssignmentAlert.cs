/*
 * SQLite row recording that a submission of a data collector was assigned, who it came from, when,
 * and whether the user has been alerted. Both the collector ID and the submission ID are indexed.
 */
using SQLite;

namespace MitaNex.Mobile.Models.Database;

public class DataCollectorSubmissionAssignmentAlert
{
    [PrimaryKey]
    public string UniqueKey { get; set; }

    [Indexed]
    public int DataCollectorId { get; set; }

    [Indexed]
    public int SubmissionId { get; set; }

    public string ReceivedFrom { get; set; }

    public DateTime AssignedDateTime { get; set; }

    public bool UserAlerted { get; set; }
}
