/*
 * Carries a submission ID, its data collector ID and name, who it was received from and a
 * submission count.
 */
namespace MitaNex.Mobile.Models.Domain;

public class DataCollectorSubmissionAssignmentNotification
{
    public int SubmissionId { get; set; }

    public int DataCollectorID { get; set; }

    public string DataCollectorName { get; set; }

    public string ReceivedFrom { get; set; }

    public int NumberOfSubmission { get; set; }
}
