/*
 * SQLite row for an alert, keyed by AlertID. It holds the alert's text, its creation time, and
 * separate received and read times and zones, each paired with a sync status int.
 */
using SQLite;

namespace MitaNex.Mobile.Models.Database;

public class Alert
{
    [PrimaryKey]
    public int AlertID { get; set; }

    public string Subject { get; set; }

    public string AlertText { get; set; }

    public DateTime CreatedTimestamp { get; set; }

    public DateTime ReceivedTimeStamp { get; set; }

    public string ReceivedTimeZone { get; set; }

    public int ReceivedSyncStatus { get; set; }

    /// <summary>
    /// Nullable, so it stays null until a read time is set, unlike the non-nullable received time.
    /// </summary>
    public DateTime? ReadTimeStamp { get; set; }

    public string ReadTimeZone { get; set; }

    public int ReadSyncStatus { get; set; }

    public string ToolTipDocumentFileName { get; set; }

    /// <summary>
    /// A local download flag; the API alert receipts have no counterpart to it.
    /// </summary>
    public bool ToolTipDocumentDownloaded { get; set; }

    public string VideoUrl { get; set; }
}
