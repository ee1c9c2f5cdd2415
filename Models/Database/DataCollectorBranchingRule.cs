/*
 * SQLite row for one branching rule, indexed by its data collector's reference. It holds the
 * RuleModel data with the operator as an int and each reference array held as one string.
 * SortOrder orders the rules.
 */
using SQLite;

namespace MitaNex.Mobile.Models.Database;

public class DataCollectorBranchingRule
{
    [PrimaryKey]
    public string UniqueKey { get; set; }

    [Indexed]
    public string DataCollectorReferenceID { get; set; }

    public string DataCollectorFieldReferenceID { get; set; }

    public int OperatorType { get; set; }

    public string FieldValue { get; set; }

    public string SectionReferenceIDs { get; set; }

    public string FieldReferenceIDs { get; set; }

    public string OptionReferenceIDs { get; set; }

    public string PublishedInReferenceIDs { get; set; }

    public int SortOrder { get; set; }
}
