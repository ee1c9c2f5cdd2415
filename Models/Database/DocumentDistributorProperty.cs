/*
 * SQLite-net table row keyed by document distributor id, holding its first install date.
 */
using SQLite;

namespace MitaNex.Mobile.Models.Database;

[Table("DocumentDistributorProperty")]
public class DocumentDistributorProperty
{
    [PrimaryKey]
    public int DocumentDistributorID { get; set; }

    [NotNull]
    public DateTime? FirstInstallDate { get; set; }
}
