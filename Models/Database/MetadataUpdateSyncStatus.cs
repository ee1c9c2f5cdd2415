/*
 * Names the integer value 1 as RequiresSync for metadata update sync status columns.
 */
namespace MitaNex.Mobile.Models.Database;

public static class MetadataUpdateSyncStatus
{
    public const int RequiresSync = 1;
}
