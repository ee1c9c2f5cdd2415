/*
 * sqlite-net row holding only a submission ID as its key, so each ID appears at most once.
 */
using SQLite;

namespace MitaNex.Mobile.Models.Database;

public class RemovedDataCollectorSubmission
{
    [PrimaryKey]
    public int DataCollectorSubmissionID { get; set; }
}
