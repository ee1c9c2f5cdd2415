/*
 * One step of a calculation, ordered by SortOrder, with a nullable field reference and a nullable
 * fixed value as possible operands.
 */
namespace MitaNex.Mobile.Models.API.ResponseModel;

public class CalculationModel : BaseResponseModel
{
    public int SortOrder { get; set; }

    public Guid? FieldReferenceId { get; set; }

    public decimal? FixedValue { get; set; }

    public string Operator { get; set; }

    public string AggregateFunction { get; set; }
}
