/*
 * Subclass of DataCollectorSubmission with no members of its own; sqlite-net maps it by class name
 * to a separate table, filled through the base copy constructor.
 */
namespace MitaNex.Mobile.Models.Database;

public class DraftDataCollectorSubmission : DataCollectorSubmission
{
    public DraftDataCollectorSubmission()
    {
    }

    public DraftDataCollectorSubmission(DataCollectorSubmission source) : base(source)
    {
    }
}
