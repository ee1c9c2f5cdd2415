/*
 * Ties a field, an operator and a comparison value to arrays of section, field, option and
 * published-in references. OrderIndex sets the order of the rules.
 */
namespace MitaNex.Mobile.Models.API.ResponseModel;

public class RuleModel : BaseResponseModel
{
    public Guid FieldReferenceId { get; set; }

    public OperatorTypeModel OperatorType { get; set; }

    public string FieldValue { get; set; }

    public int OrderIndex { get; set; }

    /// <summary>
    /// The DataCollectorBranchingRule database row holds each of these arrays as a single string.
    /// </summary>
    public Guid[] RuleSectionReferenceIds { get; set; }

    public Guid[] RuleFieldReferenceIds { get; set; }

    public Guid[] RuleOptionReferenceIds { get; set; }

    public Guid[] RulePublishedInReferenceIds { get; set; }
}
