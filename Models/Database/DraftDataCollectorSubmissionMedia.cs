/*
 * Subclass of DataCollectorSubmissionMedia with no members of its own; sqlite-net maps it by class
 * name to a separate table, filled via the copy constructor that copies all sixteen columns.
 */
namespace MitaNex.Mobile.Models.Database;

public class DraftDataCollectorSubmissionMedia : DataCollectorSubmissionMedia
{
    public DraftDataCollectorSubmissionMedia()
    {
    }

    public DraftDataCollectorSubmissionMedia(DataCollectorSubmissionMedia source) : base(source)
    {
    }
}
