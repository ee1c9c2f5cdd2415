/*
 * sqlite-net row for one option of a global data field, indexed by field ID and by reference, with
 * title, sort order and a PDF URL.
 */
using SQLite;

namespace MitaNex.Mobile.Models.Database;

public class GlobalDataFieldOption
{
    [PrimaryKey]
    public int GlobalDataFieldOptionId { get; set; }

    [Indexed]
    public int GlobalDataFieldId { get; set; }

    [Indexed]
    public string ReferenceId { get; set; }

    public string Title { get; set; }

    public int SortOrder { get; set; }

    public string PdfUrl { get; set; }
}
