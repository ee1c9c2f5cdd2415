/*
 * Records whether a submission's media is held only locally or fully synchronised.
 */
namespace MitaNex.Mobile.Enums;

public enum DataCollectorSubmissionMediaSynchronisationStatus
{
    LocalOnly = 1,
    Completed = 2
}
