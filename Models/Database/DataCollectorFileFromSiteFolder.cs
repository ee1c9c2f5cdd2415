/*
 * SQLite row naming one file-from-site folder for a data collector, keyed by a Guid and indexed by
 * collector ID.
 */
using SQLite;

namespace MitaNex.Mobile.Models.Database;

public class DataCollectorFileFromSiteFolder
{
    [PrimaryKey]
    public Guid UniqueKey { get; set; }

    [Indexed]
    public int DataCollectorID { get; set; }

    public string FolderName { get; set; }
}
