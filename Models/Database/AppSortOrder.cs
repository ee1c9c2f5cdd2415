/*
 * SQLite row that stores an app's sort position under a string UniqueKey. The offset-aware
 * LastModified of the API model is held here as a plain nullable DateTime.
 */
using SQLite;

namespace MitaNex.Mobile.Models.Database;

public class AppSortOrder
{
    [PrimaryKey]
    public string UniqueKey { get; set; }

    public int AppID { get; set; }

    public int AppTypeID { get; set; }

    public int AppOrderIndex { get; set; }

    public DateTime? LastModified { get; set; }
}
