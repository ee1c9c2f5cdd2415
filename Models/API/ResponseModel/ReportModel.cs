/*
 * Identifies a report by its ID and name.
 */
namespace MitaNex.Mobile.Models.API.ResponseModel;

public class ReportModel : BaseResponseModel
{
    public int ReportId { get; set; }

    public string ReportName { get; set; }
}
