/*
 * Holder that groups a field definition, its validation settings, its stored submission record and
 * that record's section instance ID.
 */
using MitaNex.Mobile.Models.Database;
using MitaNex.Mobile.Models.Database.Base;

namespace MitaNex.Mobile.Models.Domain.Forms;

public class FieldSubmissionPair
{
    public DataCollectorField Field { get; set; }

    public DataCollectorFieldValidationBase Validation { get; set; }

    public DataCollectorSubmissionField Submission { get; set; }

    public string SectionInstanceID { get; set; }
}
