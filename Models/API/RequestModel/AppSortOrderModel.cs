/*
 * Defines the request body setting an app's sort position, along with when that change was made.
 */
namespace MitaNex.Mobile.Models.API.RequestModel;

public class AppSortOrderModel
{
    public int AppId { get; set; }

    public int AppTypeId { get; set; }

    public int SortOrder { get; set; }

    public DateTimeOffset LastModified { get; set; }
}
