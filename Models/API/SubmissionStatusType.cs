/*
 * Two submission states numbered from 1, so a default value of 0 matches neither member.
 */
namespace MitaNex.Mobile.Models.Api;

public enum SubmissionStatusType
{
    Pending = 1,
    Submitted = 2
}
