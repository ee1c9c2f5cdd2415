/*
 * sqlite-net row for a folder within a document distributor, keyed by UniqueKey rather than its
 * folder reference ID, and pointing to its parent through ParentFolderReferenceID.
 */
using SQLite;

namespace MitaNex.Mobile.Models.Database;

public class DocumentDistributorFolder
{
    [PrimaryKey]
    public string UniqueKey { get; set; }

    public string DocumentDistributorFolderReferenceId { get; set; }

    public string ParentFolderReferenceID { get; set; }

    [Indexed]
    public string DocumentDistributorReferenceId { get; set; }

    public string Name { get; set; }

    public int SortOrder { get; set; }
}
