/*
 * Defines the request body assigning a document distributor to a user by IDs.
 */
namespace MitaNex.Mobile.Models.API.RequestModel;

public class DocumentDistributorAssignmentRequestModel
{
    public int DocumentDistributorId { get; set; }

    public int UserId { get; set; }
}
