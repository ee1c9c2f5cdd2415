/*
 * Subclass of DataCollectorSubmissionField with no members of its own; sqlite-net maps it by class
 * name to a separate table, filled via the base copy constructor.
 */
namespace MitaNex.Mobile.Models.Database;

public class DraftDataCollectorSubmissionField : DataCollectorSubmissionField
{
    public DraftDataCollectorSubmissionField()
    {
    }

    public DraftDataCollectorSubmissionField(DataCollectorSubmissionField source) : base(source)
    {
    }
}
