/*
 * sqlite-net row per document recording when and in which time zone the client read it, plus a
 * sync status.
 */
using SQLite;

namespace MitaNex.Mobile.Models.Database;

public class DocumentDistributorDocumentRead
{
    [PrimaryKey]
    public string DocumentReferenceId { get; set; }

    public DateTime? ClientReadTimeStamp { get; set; }

    public string ClientReadTimeZone { get; set; }

    public int SyncStatus { get; set; }
}
