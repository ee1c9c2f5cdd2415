/*
 * sqlite-net row, one per document, marking it favourite with a deleted flag and sync status.
 */
using SQLite;

namespace MitaNex.Mobile.Models.Database;

public class DocumentDistributorFavouriteDocument
{
    [PrimaryKey]
    public string DocumentReferenceId { get; set; }

    public bool IsDeleted { get; set; }

    public int SyncStatus { get; set; }
}
