/*
 * sqlite-net row for a document distributor, keyed by its string reference ID with the integer ID
 * indexed for lookups, plus version and install details.
 */
using SQLite;

namespace MitaNex.Mobile.Models.Database;

public class DocumentDistributor
{
    [PrimaryKey]
    public string DocumentDistributorReferenceId { get; set; }

    [Indexed]
    public int DocumentDistributorID { get; set; }

    public string Name { get; set; }

    public int Version { get; set; }

    public DateTime VersionInstallDate { get; set; }

    public bool AutoReadFirstInstall { get; set; }

    public DateTime? AutoReadFirstInstallDate { get; set; }
}
