/*
 * Lists the database sync states PENDING and POST_COMPLETE, stored as one and two.
 */
namespace MitaNex.Mobile.Enums;

public enum DatabaseSyncStatusTypeIdentifier
{
    PENDING = 1,
    POST_COMPLETE = 2
}
