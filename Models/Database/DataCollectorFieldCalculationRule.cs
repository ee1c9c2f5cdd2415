/*
 * SQLite row for one step of a field's calculation, indexed by the owning field. It mirrors
 * CalculationModel, with the source field reference held as a string.
 */
using SQLite;

namespace MitaNex.Mobile.Models.Database;

public class DataCollectorFieldCalculationRule
{
    [PrimaryKey]
    public string UniqueKey { get; set; }

    [Indexed]
    public string DataCollectorFieldReferenceID { get; set; }

    public int SortOrder { get; set; }

    public string SourceFieldReferenceId { get; set; }

    public decimal? FixedValue { get; set; }

    public string Operator { get; set; }

    public string AggregateFunction { get; set; }
}
