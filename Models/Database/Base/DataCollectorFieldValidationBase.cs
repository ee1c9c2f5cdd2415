/*
 * Abstract base for field validation rows: a string primary key and an indexed field reference, so
 * a field's rules can be fetched by that reference.
 */
using SQLite;

namespace MitaNex.Mobile.Models.Database.Base;

public abstract class DataCollectorFieldValidationBase
{
    [PrimaryKey]
    public string UniqueKey { get; set; }

    [Indexed]
    public string DataCollectorFieldReferenceID { get; set; }
}
