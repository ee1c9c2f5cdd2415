/*
 * SQLite row whose only column, the build string, is also its primary key.
 */
using SQLite;

namespace MitaNex.Mobile.Models.Database;

public class AppVersion
{
    [PrimaryKey]
    public string Build { get; set; }
}
