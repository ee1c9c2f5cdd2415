/*
 * SQLite row for the signed-in user's configuration, keyed by login name. It holds the token and
 * password hash, the per-user flags and limits also found in AuthenticationResponse, a flag for
 * hiding data collectors, and nullable timestamps for syncing, clearing unread items, the current
 * workflow date and OnSleep.
 */
using SQLite;

namespace MitaNex.Mobile.Models.Database;

public class Configuration
{
    [PrimaryKey]
    public string UserLoginName { get; set; }

    public int UserID { get; set; }

    public string UserToken { get; set; }

    public string PasswordHash { get; set; }

    public Guid LastLoginID { get; set; }

    public string ClientReferenceID { get; set; }

    public string ClientLogoUrl { get; set; }

    public string DocumentReadMessage { get; set; }

    public string PhotoCompression { get; set; }

    public bool CanAssignAppsFromMobile { get; set; }

    public bool CanEditDeleteData { get; set; }

    public bool BypassStartOfDay { get; set; }

    public bool SendSupportLog { get; set; }

    /// <summary>
    /// These three nullable ints match the equally nullable limits in AuthenticationResponse.
    /// </summary>
    public int? DeviceLogoutTimeMinutes { get; set; }

    public int? MinimumPasswordLength { get; set; }

    public int? VideoMaxLengthInSeconds { get; set; }

    public bool HideDataColletorsFromAppsList { get; set; }

    /// <summary>
    /// All five timestamps are nullable DateTimes and carry no time zone column.
    /// </summary>
    public DateTime? LastSyncDateTime { get; set; }

    public DateTime? LastSuccessfulUserSyncDateTime { get; set; }

    public DateTime? ClearUnreadDateTime { get; set; }

    public DateTime? CurrentWorkflowDate { get; set; }

    public DateTime? OnSleepDateTime { get; set; }
}
