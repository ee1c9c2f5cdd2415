/*
 * sqlite-net row holding one keyword; indexing by document reference lets a document have many
 * keyword rows.
 */
using SQLite;

namespace MitaNex.Mobile.Models.Database;

public class DocumentDistributorDocumentKeyword
{
    [PrimaryKey]
    public string UniqueKey { get; set; }

    [Indexed]
    public string DocumentReferenceID { get; set; }

    public string Keyword { get; set; }
}
