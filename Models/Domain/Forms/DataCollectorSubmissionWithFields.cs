/*
 * Bundles one submission row with a list of field rows in a single object.
 */
using MitaNex.Mobile.Models.Database;

namespace MitaNex.Mobile.Models.Domain.Forms;

public class DataCollectorSubmissionWithFields
{
    public DataCollectorSubmission DataCollectorSubmission { get; set; }

    public List<DataCollectorSubmissionField> DataCollectorSubmissionFields { get; set; }
}
