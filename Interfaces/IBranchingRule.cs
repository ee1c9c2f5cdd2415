/*
 * A rule that tests a referenced field's value with an operator, placed in order by SortOrder.
 */
using MitaNex.Mobile.Enums;

namespace MitaNex.Mobile.Interfaces;

public interface IBranchingRule
{
    int SortOrder { get; set; }
    string FieldReferenceId { get; set; }
    RuleOperator Operator { get; set; }
    string FieldValue { get; set; }
}
