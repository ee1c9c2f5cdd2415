/*
 * SQLite row for one selectable option of a field, indexed by the field reference, with its value
 * text and an optional sort position.
 */
using SQLite;

namespace MitaNex.Mobile.Models.Database;

public class DataCollectorOption
{
    [PrimaryKey]
    public string UniqueKey { get; set; }

    public string DataCollectorOptionReferenceID { get; set; }

    [Indexed]
    public string DataCollectorFieldReferenceID { get; set; }

    public string Value { get; set; }

    public int? SortOrder { get; set; }
}
