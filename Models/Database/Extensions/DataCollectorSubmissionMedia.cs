/*
 * Adds the field and submission reference IDs, section instance ID, submission ID and a
 * one-to-many flag to the stored media columns, so one object carries a media row together with
 * its submission context.
 */
namespace MitaNex.Mobile.Models.Database.Extensions;

public class DataCollectorSubmissionMedia : Models.Database.DataCollectorSubmissionMedia
{
    public string DataCollectorFieldReferenceID { get; set; }

    public string SectionInstanceID { get; set; }

    public string DataCollectorSubmissionReferenceID { get; set; }

    public int DataCollectorSubmissionID { get; set; }

    public bool IsOneToManySubmission { get; set; }
}
