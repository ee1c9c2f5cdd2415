/*
 * sqlite-net row for a global data field keyed by integer ID, with title, version and flags for
 * multiple and cascading selection.
 */
using SQLite;

namespace MitaNex.Mobile.Models.Database;

public class GlobalDataField
{
    [PrimaryKey]
    public int GlobalDataFieldId { get; set; }

    public string ReferenceId { get; set; }

    public string Title { get; set; }

    public int Version { get; set; }

    public bool AllowMultipleSelect { get; set; }

    public bool IsCascadingSelect { get; set; }
}
