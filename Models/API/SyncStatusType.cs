/*
 * Two sync states numbered from 1, so a default value of 0 matches neither member.
 */
namespace MitaNex.Mobile.Models.Api;

public enum SyncStatusType
{
    Pending = 1,
    Synced = 2
}
