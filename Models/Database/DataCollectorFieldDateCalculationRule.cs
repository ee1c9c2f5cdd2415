/*
 * Stores one date calculation rule for a data collector field as a SQLite row, keyed by UniqueKey
 * and found through its indexed owning-field reference.
 */
namespace MitaNex.Mobile.Models.Database;

[Serializable]
[SQLite.Table("DataCollectorFieldDateCalculationRule")]
public class DataCollectorFieldDateCalculationRule
{
    [SQLite.PrimaryKey]
    public string UniqueKey { get; set; }

    [SQLite.NotNull]
    [SQLite.Indexed]
    public string DataCollectorFieldReferenceID { get; set; }

    [SQLite.NotNull]
    public int SortOrder { get; set; }

    public string SourceFieldReferenceId { get; set; }

    public bool IsToday { get; set; }

    public string Operator { get; set; }
}
