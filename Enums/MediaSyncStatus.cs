/*
 * Tracks a media file's upload state, from not uploaded through pending to uploaded.
 */
namespace MitaNex.Mobile.Enums;

public enum MediaSyncStatus
{
    NotUploaded = 0,
    PendingUpload = 1,
    Uploaded = 2
}
