/*
 * Holds one flag value, marking a submission whose media upload is partial.
 */
namespace MitaNex.Mobile.Enums;

public enum CombinedMediaSubmissionStatusFlag
{
    MediaUploadStatusPartial = 1
}
