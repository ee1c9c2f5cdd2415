/*
 * Sync states; Save is an alias of NotCompleted (0), and Deleted is the only negative value.
 */
namespace MitaNex.Mobile.Enums;

public enum SynchronisationStatus
{
    NotCompleted = 0,
    PendingSync = 1,
    Synced = 2,
    Deleted = -1,
    Inbound = 6,
    Outbound = 5,
    Inbound_Submitted = 4,
    Outbound_Submitted = 3,
    Save = NotCompleted,
    Dirty = 7
}
