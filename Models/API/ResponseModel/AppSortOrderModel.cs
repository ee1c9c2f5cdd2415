/*
 * Sort position of one app, identified by app ID and app type ID, with an optional offset-aware
 * modification time.
 */
namespace MitaNex.Mobile.Models.API.ResponseModel;

public class AppSortOrderModel : BaseResponseModel
{
    public int AppId { get; set; }

    public int AppTypeId { get; set; }

    public int SortOrder { get; set; }

    public DateTimeOffset? LastModified { get; set; }
}
