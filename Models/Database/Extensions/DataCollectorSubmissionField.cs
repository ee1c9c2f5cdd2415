/*
 * Adds field type, media count, first media file name and a DeletedMedia string on top of the
 * stored submission field columns.
 */
namespace MitaNex.Mobile.Models.Database.Extensions;

public class DataCollectorSubmissionField : Models.Database.DataCollectorSubmissionField
{
    public int FieldType { get; set; }

    public int NumberOfMedia { get; set; }

    public string FirstMediaFileName { get; set; }

    public string DeletedMedia { get; set; }
}
