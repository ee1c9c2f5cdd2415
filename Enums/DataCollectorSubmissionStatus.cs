/*
 * Uses integer constants, not enum members, for the draft, completed and copied submission states.
 */
namespace MitaNex.Mobile.Enums;

public static class DataCollectorSubmissionStatus
{
    public const int Draft = 0;
    public const int Completed = 2;
    public const int Copied = 8;
}
