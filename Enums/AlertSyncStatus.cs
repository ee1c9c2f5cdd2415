/*
 * Marks whether an alert is held only locally or has been synced.
 */
namespace MitaNex.Mobile.Enums;

public enum AlertSyncStatus
{
    LocalOnly = 1,
    Synced = 2
}
