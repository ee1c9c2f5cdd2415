/*
 * NotComplete and Red share the value zero, so the two always compare equal.
 */
namespace MitaNex.Mobile.Enums;

public enum SyncStatus
{
    MarkedForDeletion = -1,
    NotComplete = 0,
    Red = 0,
    Yellow = 1,
    AllGood = 2
}
