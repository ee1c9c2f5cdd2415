/*
 * Subclass of DataCollectorSubmissionRepeatedSection with no members of its own; sqlite-net maps
 * it by class name to a separate table of its own, filled through the base copy constructor that
 * copies all eight columns.
 */
namespace MitaNex.Mobile.Models.Database;

public class DraftDataCollectorSubmissionRepeatedSection : DataCollectorSubmissionRepeatedSection
{
    public DraftDataCollectorSubmissionRepeatedSection()
    {
    }

    public DraftDataCollectorSubmissionRepeatedSection(DataCollectorSubmissionRepeatedSection source) : base(source)
    {
    }
}
