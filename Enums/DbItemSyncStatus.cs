/*
 * Has a single sync state for a database item, Synced, with value two.
 */
namespace MitaNex.Mobile.Enums;

public enum DbItemSyncStatus
{
    Synced = 2
}
