/*
 * Lists approval states of a data collector submission; the numeric values are fixed and not
 * sequential.
 */
namespace MitaNex.Mobile.Enums;

public enum DataCollectorApprovalStatusType
{
    Submitted = 2,
    Rejected = 9,
    Approved = 10
}
