/*
 * One ordered step of a date calculation, holding an optional field reference, a today flag and an
 * operator string.
 */
namespace MitaNex.Mobile.Models.API.ResponseModel;

public class DateCalculationModel : BaseResponseModel
{
    public int SortOrder { get; set; }

    public Guid? FieldReferenceId { get; set; }

    public bool IsToday { get; set; }

    public string Operator { get; set; }
}
